/*
 * Letterboxes or pillarboxes a camera to a fixed aspect ratio by shrinking its viewport rect to a
 * centred box, in the editor as well as at runtime. Apply recomputes the rect when the component
 * is reset, enabled or edited, and whenever Update sees the screen size or target aspect change.
 * When black bars are wanted, a child camera that renders no layers first clears the whole screen
 * to barColor. The target camera, given a higher depth, then draws into the box.
 */
using UnityEngine;
[ExecuteAlways]
[DisallowMultipleComponent]
public class PrologueAspectBox : MonoBehaviour
{
    [Header("Aspect")]
    public float targetAspect = 16f / 9f;

    [Header("Target Camera")]
    public Camera targetCamera;

    [Header("Black Bars Guarantee")]
    public bool ensureBlackBars = true;
    public Color barColor = Color.black;
    [Tooltip("背景清黑相机 depth（要小于 targetCamera 的 depth）")]
    public float backgroundDepth = 90f;
    [Tooltip("目标相机 depth（确保在背景相机之后渲染）")]
    public float targetDepth = 100f;

    [Header("Debug")]
    public bool logOnApply = false;

    /// <summary>
    /// Values cached by Apply, so that Update calls Apply again only when one of them changes.
    /// </summary>
    private int _lastW;
    private int _lastH;
    private float _lastTargetAspect;
    private Camera _bgCam;

    void Reset()
    {
        targetCamera = GetComponent<Camera>();
        Apply();
    }

    void OnEnable() => Apply();
    void OnValidate() => Apply();

    void Update()
    {
        // 窗口/分辨率变化时自动更新（编辑器与运行时都可用）
        if (_lastW != Screen.width || _lastH != Screen.height || !Mathf.Approximately(_lastTargetAspect, targetAspect))
        {
            Apply();
        }
    }

    public void Apply()
    {
        if (!targetCamera)
        {
            targetCamera = GetComponent<Camera>();
        }
        if (!targetCamera)
        {
            return;
        }

        _lastW = Screen.width;
        _lastH = Screen.height;
        _lastTargetAspect = targetAspect;

        // 1) 黑边保底：子物体背景相机 + 主相机绘制内容到指定区域
        //    深度：backgroundDepth < targetDepth，确保背景先画
        if (ensureBlackBars)
        {
            EnsureBackgroundCamera();
            ApplyBackgroundCameraSettings();
       }
        else
        {
            // 没有背景相机时，主相机自行清屏（区域外可能残留画面，不推荐）
            targetCamera.clearFlags = CameraClearFlags.SolidColor; // 任意非 DontClear 的模式
            var bg = targetCamera.backgroundColor;
            targetCamera.backgroundColor = new Color(bg.r, bg.g, bg.b, 1f);
        }

        // 确保主相机深度大于背景相机，使其后渲染（不覆盖背景）
        targetCamera.depth = targetDepth;

        // 2) 获取窗口长宽比
        int sw = Mathf.Max(16, Screen.width);
        // Sizes below 16 pixels are treated as 16, which keeps the division defined even for a
        // zero-height window.
        int sh = Mathf.Max(16, Screen.height);
        float windowAspect = (float)sw / sh;
        // Clamps a zero or negative target aspect to a tiny positive value so the ratios below
        // stay finite.
        float desired = Mathf.Max(0.0001f, targetAspect);

        // 3) 计算 viewport rect（保证运行时/编辑器一致）
        Rect rect;
        // A window wider than the target keeps full height and narrows the width, with bars left
        // and right: 1920x800 (2.4) at 16:9 (about 1.778) gives width about 0.741 and x about
        // 0.130.
        if (windowAspect > desired)
        {
            float w = desired / windowAspect;
            float x = (1f - w) * 0.5f;
            rect = new Rect(x, 0f, w, 1f);
        }
        else
        {
            // Otherwise the bars go top and bottom: 1280x1024 (1.25) at 16:9 gives height about
            // 0.703 and y about 0.148.
            float h = windowAspect / desired;
            float y = (1f - h) * 0.5f;
            rect = new Rect(0f, y, 1f, h);
        }

        targetCamera.rect = rect;

        if (logOnApply)
        {
            Debug.Log($"[PrologueAspectBox] Screen={sw}x{sh} windowAspect={windowAspect:F4} " +
                      $"targetAspect={desired:F4} rect={rect}");
        }
    }

    private void EnsureBackgroundCamera()
    {
        if (_bgCam != null)
        {
            return;
        }

        // 优先查找已存在的背景相机（命名约定）
        var existing = transform.Find("[BlackBarsBackgroundCamera]");
        if (existing != null)
        {
            _bgCam = existing.GetComponent<Camera>();
            if (_bgCam != null)
            {
                return;
            }
        }

        var go = new GameObject("[BlackBarsBackgroundCamera]");
        go.transform.SetParent(transform, false);
        _bgCam = go.AddComponent<Camera>();
    }

    private void ApplyBackgroundCameraSettings()
    {
        if (!_bgCam)
        {
            return;
        }

        // 背景相机：全屏覆盖、清屏、不渲染任何层
        _bgCam.clearFlags = CameraClearFlags.SolidColor;
        _bgCam.backgroundColor = barColor;
        _bgCam.cullingMask = 0;                     // 不渲染任何层
        _bgCam.depth = backgroundDepth;              // 深度小 → 先渲染
        _bgCam.rect = new Rect(0f, 0f, 1f, 1f);      // 全屏覆盖
        // Follows the target camera's display so the bars clear the same screen that the box is
        // drawn on.
        _bgCam.targetDisplay = targetCamera.targetDisplay;
    }
}
