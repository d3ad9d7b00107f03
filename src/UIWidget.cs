/*
 * Drives a UI panel's visibility and input through its CanvasGroup, either instantly via
 * OnOpen/OnClose or over time via the PlayOpen/PlayClose coroutines, which fade alpha through
 * CoFade. Input is switched off while a transition runs, then set from the overlay flags when it
 * ends. Persistent widgets ignore SetInteractable. Most steps first check `this == null`, which in
 * Unity is true once the object has been destroyed.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class UIWidget : MonoBehaviour
{
    [Header("UI Identity")]
    public string Id = "Unnamed";

    [Header("Parent Routing (optional)")]
    public string ParentKey = "";

    [Tooltip("常驻：不会被 UIManager 禁用交互/不会被 CloseAll 关闭")]
    public bool IsPersistent = false;

    [Header("Stack Behavior")]
    [Tooltip("Overlay：打开时不禁用下层 UI（如 ScreenFX / Toast / Hint）")]
    public bool IsOverlay = false;

    [Tooltip("Overlay 是否需要吃输入（比如遮罩/弹窗）。ScreenFX 一般为 false")]
    public bool OverlayConsumesInput = false;

    [SerializeField, Range(0f, 2f)] private float openFadeDuration = 0.25f;
    [SerializeField, Range(0f, 2f)] private float closeFadeDuration = 0.2f;
    [Header("Optional Fade")]
    [SerializeField] private bool fadeOnOpen = false;
    [SerializeField] private bool fadeOnClose = false;
    [SerializeField] private bool useUnscaledTime = true;

    private CanvasGroup _group;
    /// <summary>
    /// Returns null for a destroyed widget; otherwise re-fetches the CanvasGroup if the cached
    /// reference was lost, for example after OnDestroy cleared it.
    /// </summary>
    protected CanvasGroup group
    {
        get
        {
            if (this == null) return null;
            if (_group == null) _group = GetComponent<CanvasGroup>();
            return _group;
        }
    }

    /// <summary>
    /// Caches the CanvasGroup early and adds one if it is absent, so later calls normally find a
    /// group.
    /// </summary>
    protected virtual void Awake()
    {
        _group = GetComponent<CanvasGroup>();
        if (_group == null)
            _group = gameObject.AddComponent<CanvasGroup>();
    }

    // 旧的即时接口：保留（兼容 UIManager）
    public virtual void OnOpen()
    {
        if (this == null || group == null) return;

        group.alpha = 1;

        // ✅ Overlay 默认不吃输入（否则会锁死 HUD）
        if (IsOverlay && !OverlayConsumesInput)
        {
            group.interactable = false;
            group.blocksRaycasts = false;
        }
        else
        {
            group.interactable = true;
            group.blocksRaycasts = true;
        }
    }

    public virtual void OnClose()
    {
        if (this == null || group == null) return;
        group.alpha = 0;
        group.interactable = false;
        group.blocksRaycasts = false;
    }

    public void SetInteractable(bool v, string reason = "")
    {
        if (this == null) return;
        if (group == null) return;
        // Persistent widgets keep their input state whatever the caller asks, and only log the
        // ignored request.
        if (IsPersistent)
        {
            Debug.Log($"[UI] {Id} is persistent, ignore SetInteractable({v}) <- {reason}");
            return;
        }
        group.interactable = v;
        group.blocksRaycasts = v;
        Debug.Log($"[UI] {Id}.SetInteractable({v}) <- {reason}");
    }

    // ===== 动效版：供 UIManager(TryOpen/CloseByKey) 调用 =====
    public IEnumerator PlayOpen()
    {
        if (this == null) yield break;

        // OnOpen runs first so overrides still execute, but its alpha and input settings are
        // overwritten just below during the transition.
        OnOpen();
        var cg = group;
        if (cg == null) yield break;

        // 打开过程中避免点击穿透
        cg.interactable = false;
        cg.blocksRaycasts = false;

        if (!fadeOnOpen || openFadeDuration <= 0f)
        {
            cg.alpha = 1f;
        }
        else
        {
            cg.alpha = 0f;
            yield return CoFade(0f, 1f, openFadeDuration);
        }

        // The fade spans several frames, so the widget may have been destroyed while waiting.
        if (this == null) yield break;
        if (cg == null) yield break;

        // 打开完成后设置输入状态（如有 Overlay 规则）
        if (IsOverlay && !OverlayConsumesInput)
        {
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }
        else
        {
            cg.interactable = true;
            cg.blocksRaycasts = true;
        }
    }

    public IEnumerator PlayClose()
    {
        if (group == null) yield break;

        // Stops an open fade still running on this widget, so it can't fight the close fade.
        StopAllCoroutines();

        // 关闭过程中禁止交互
        group.interactable = false;
        group.blocksRaycasts = false;

        if (!fadeOnClose || closeFadeDuration <= 0f)
        {
            group.alpha = 0f;
            yield break;
        }

        // Fades from the current alpha, so a half-opened widget at 0.6 closes from 0.6 rather than
        // jumping to 1.
        yield return CoFade(group.alpha, 0f, closeFadeDuration);

        if (group != null)
            group.alpha = 0f;
    }

    private IEnumerator CoFade(float from, float to, float duration)
    {
        if (this == null) yield break;
        var cg = group;
        if (cg == null) yield break;

        cg.alpha = from;
        float t = 0f;

        // Guards against dividing by zero. With a duration of 0.25 and frames of 0.1s, t runs 0.1,
        // 0.2, 0.3, giving alpha steps of 0.4, 0.8, then 1 after clamping.
        duration = Mathf.Max(0.0001f, duration);
        while (t < duration)
        {
            if (this == null) yield break;
            if (cg == null) yield break;

            // Unscaled time lets fades finish while Time.timeScale is 0, such as during a pause.
            t += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float a = Mathf.Clamp01(t / duration);
            cg.alpha = Mathf.Lerp(from, to, a);
            yield return null;
        }

        if (cg != null) cg.alpha = to;
    }

    /// <summary>
    /// Stops any running fade so none touches the group after destruction, and drops the cached
    /// reference.
    /// </summary>
    private void OnDestroy()
    {
        StopAllCoroutines();
        _group = null;
    }
}
