/*
 * Builds sprite overlays for a generated mask result inside maskRoot and has the tween controller
 * animate them in and out. Apply replaces the previous overlays with one SpriteRenderer child per
 * placed piece, set at the centre of the piece's cells on the 3x3 slot grid, and then plays the
 * show animation. A TurnResetEvent, received while the component is enabled, starts the exit
 * animation, and the overlays are destroyed when it finishes. _isExiting stops a second reset from
 * starting another exit while one is running.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaskGridView : MonoBehaviour
{
    [Header("Layout")]
    [SerializeField] private MaskGridSlots slots;


    [SerializeField] private int pieceSortingOrder = 10;
    [Header("Piece Overlay Render")]
    [SerializeField] private GameObject pieceOverlayPrefab;

    [Header("Root")]
    [SerializeField] private Transform maskRoot;
    [SerializeField] private MaskGridTweenController tween;

    private Subscription _subTurnReset;
    private readonly List<SpriteRenderer> _pieceOverlays = new List<SpriteRenderer>();
    private bool _isExiting;

    private void Awake()
    {
        if (maskRoot == null)
        {
            maskRoot = transform;
        }
    }

    private void OnEnable()
    {
        _subTurnReset = EventBus.Subscribe<TurnResetEvent>(_ => ResetView());
    }

    private void OnDisable()
    {
        _subTurnReset.Dispose();
    }

    public void Apply(MaskTypes.Result result)
    {
        if (result == null)
        {
            return;
        }

        if (maskRoot == null)
        {
            maskRoot = transform;
        }

        if (!maskRoot.gameObject.activeSelf)
        {
            maskRoot.gameObject.SetActive(true);
        }

        // 一开始强制回到 B：内容已经基于网格中间布局好
        if (tween != null)
        {
            tween.SnapToPoseB();
        }

        // 将拼图内容直接铺在 maskRoot 内部
        ApplyPieceOverlays(result);

        // 内容铺好后，在切图片前一瞬间跳回 A，避免“直接显示成 B 姿态的一帧”
        if (tween != null)
        {
            tween.SnapToPoseA();
        }

        if (tween != null)
        {
            tween.PlayShowToB();
        }
    }

    private void ApplyPieceOverlays(MaskTypes.Result result)
    {
        ClearPieceOverlays();

        if (result.placements == null || result.placements.Count == 0)
        {
            return;
        }

        for (int i = 0; i < result.placements.Count; i++)
        {
            MaskTypes.Placement p = result.placements[i];
            // Placements with no piece or no final sprite get no overlay, but i still advances, so
            // overlay names follow placement order and can have gaps.
            if (p.piece == null || p.piece.finalSprite == null)
            {
                continue;
            }

            SpriteRenderer pieceRenderer = CreatePieceOverlayRenderer(i);
            pieceRenderer.sprite = p.piece.finalSprite;
            pieceRenderer.sortingOrder = pieceSortingOrder;

            // Positions are computed while the root sits at pose B, so the local offsets stored
            // below line up with the grid once the root tweens back to B.
            Vector2 gridCenter = ComputePieceCenterInGrid(p.piece, p.offset);
            Vector3 worldCenter = GridToWorld(gridCenter);

            // 因为 maskRoot 在关卡中会播放滑入动画，这里加入 Overlay 时
            // 直接转换到 maskRoot 的局部空间，保证一起滑动。
            pieceRenderer.transform.localPosition = maskRoot.InverseTransformPoint(worldCenter);
            pieceRenderer.transform.localRotation = Quaternion.identity;
            pieceRenderer.transform.localScale = Vector3.one;
        }
    }

    private SpriteRenderer CreatePieceOverlayRenderer(int index)
    {
        GameObject go;
        if (pieceOverlayPrefab != null)
        {
            go = Instantiate(pieceOverlayPrefab, maskRoot);
        }
        else
        {
            go = new GameObject($"PieceOverlay_{index}");
            go.transform.SetParent(maskRoot, false);
        }

        // The name is set again after Instantiate, which would otherwise give the clone its
        // prefab-based name. A prefab with no SpriteRenderer gets one added.
        go.name = $"PieceOverlay_{index}";
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        if (sr == null)
        {
            sr = go.AddComponent<SpriteRenderer>();
        }

        _pieceOverlays.Add(sr);
        return sr;
    }

    private void ClearPieceOverlays()
    {
        for (int i = 0; i < _pieceOverlays.Count; i++)
        {
            if (_pieceOverlays[i] != null)
            {
                Destroy(_pieceOverlays[i].gameObject);
            }
        }

        _pieceOverlays.Clear();
    }

    private void ResetView()
    {
        // A reset that arrives during an exit is dropped. The flag clears only in the exit's
        // completion callback or in the path below that has no tween controller.
        if (_isExiting)
        {
            return;
        }

        _isExiting = true;

        if (tween != null)
        {
            tween.PlayExitToCThenHide(() =>
            {
                ClearPieceOverlays();
                _isExiting = false;
            });
        }
        else
        {
            ClearPieceOverlays();
            if (maskRoot != null)
            {
                maskRoot.gameObject.SetActive(false);
            }

            _isExiting = false;
        }
    }

    /// <summary>
    /// Averages the cell coordinates and adds the placement offset. Example: cells (0,0), (1,0) and
    /// (0,1) sum to (1,1) and average (0.33,0.33); offset (1,0) then gives (1.33,0.33). A piece
    /// with no cells returns the offset itself.
    /// </summary>
    private static Vector2 ComputePieceCenterInGrid(MaskPieceDef piece, Vector2Int offset)
    {
        float sx = 0f;
        float sy = 0f;
        int n = 0;

        foreach (var c in piece.cells)
        {
            sx += c.local.x;
            sy += c.local.y;
            n++;
        }

        if (n <= 0)
        {
            return new Vector2(offset.x, offset.y);
        }

        float cx = sx / n;
        float cy = sy / n;
        return new Vector2(cx + offset.x, cy + offset.y);
    }

    // 用已绘制好的 3x3 网格中心，把逻辑格坐标（0..2）映射到世界坐标
    private Vector3 GridToWorld(Vector2 grid)
    {
        // Without a usable slot grid, every piece lands on the root's position, or on the origin
        // if there is no root.
        if (slots == null || !slots.IsValid() || maskRoot == null)
        {
            return maskRoot != null ? maskRoot.position : Vector3.zero;
        }

        // Coordinates are clamped to 0..2 and blended bilinearly between the four surrounding
        // slots, where slot index = row*3 + column. Example: (0.5,1.5) uses slots 3, 4, 6 and 7
        // with tx = ty = 0.5, which gives their average. At 2.0 the upper neighbour is capped at 2
        // and its weight is 0.
        float gx = Mathf.Clamp(grid.x, 0f, 2f);
        float gy = Mathf.Clamp(grid.y, 0f, 2f);

        int x0 = Mathf.FloorToInt(gx);
        int y0 = Mathf.FloorToInt(gy);
        int x1 = Mathf.Min(x0 + 1, 2);
        int y1 = Mathf.Min(y0 + 1, 2);

        float tx = gx - x0;
        float ty = gy - y0;

        Vector3 bl = slots.GetWorldPos(y0 * 3 + x0);
        Vector3 br = slots.GetWorldPos(y0 * 3 + x1);
        Vector3 tl = slots.GetWorldPos(y1 * 3 + x0);
        Vector3 tr = slots.GetWorldPos(y1 * 3 + x1);

        Vector3 bottom = Vector3.Lerp(bl, br, tx);
        Vector3 top = Vector3.Lerp(tl, tr, tx);
        return Vector3.Lerp(bottom, top, ty);
    }
}
