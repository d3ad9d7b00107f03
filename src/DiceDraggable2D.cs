/*
 * Lets the player drag one die with the mouse, and on release asks the grid to snap it into a slot
 * or swap it with the die there. If that fails, the die falls back to its starting slot or its
 * last valid position. Dragging is blocked during a roll, while a lock event is in force, or while
 * the bound layout manager reports that editing is off. Right-clicking an idle die sends it to the
 * home position given by BindHome and frees its slot. Each move tells the layout manager that the
 * arrangement may have changed.
 */
using System;
using UnityEngine;

/// <summary>
/// 单个骰子物体：鼠标可拖动，松手后通过 DiceGridManager 吸附/交换到最近的 3x3 槽位中心。
/// 需要挂在骰子物体上，并且该物体有 Collider2D（用于 OnMouse* 或射线检测）。
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class DiceDraggable2D : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private DiceGridManager grid;

    [Header("Drag Visual")]
    [SerializeField] private int dragSortingOrder = 50;

    /// <summary>
    /// Cleared by DiceRollStartEvent and set by DiceRollStopEvent, so dice cannot be picked up in
    /// the middle of a roll.
    /// </summary>
    private bool _canDrag = true;

    private Camera _cam;
    private SpriteRenderer _sr;
    /// <summary>
    /// Sorting order captured in Awake; it is restored when a drag ends, after dragSortingOrder had
    /// drawn the die above the others.
    /// </summary>
    private int _baseOrder;
    /// <summary>
    /// Slot the die held when the drag began, or -1 if it had none; used to send the die back when
    /// the drop does not land in a slot.
    /// </summary>
    private int _dragBeginSlot = -1;
    private bool _layoutLocked;
    private bool _dragging;
    /// <summary>
    /// Offset from the cursor to the die's position at pick-up, so the die does not jump to centre
    /// on the cursor.
    /// </summary>
    private Vector3 _dragOffset;

    private DiceLayoutManager _layout;
    private Vector3 _homePos;
    private bool _hasHome;
    private Vector3 _lastValidPos;

    private Subscription _subRollStart;
    private Subscription _subRollStop;
    private Subscription _subLayoutLock;

    private void Awake()
    {
        _cam = Camera.main;
        _sr = GetComponent<SpriteRenderer>();
        if (_sr != null)
        {
            _baseOrder = _sr.sortingOrder;
        }
        _lastValidPos = transform.position;
    }

    private void OnEnable()
    {
        // Subscriptions are made on each enable and disposed in OnDisable; events sent while the
        // die is disabled are missed, so flags such as _canDrag keep whatever value they had.
        _subRollStart = EventBus.Subscribe<DiceRollStartEvent>(_ => { _canDrag = false; });
        _subRollStop = EventBus.Subscribe<DiceRollStopEvent>(_ => { _canDrag = true; });
        _subLayoutLock = EventBus.Subscribe<DiceLayoutLockChangedEvent>(OnLayoutLockChanged);
    }

    private void OnDisable()
    {
        _subRollStart.Dispose();
        _subRollStop.Dispose();
        _subLayoutLock.Dispose();
    }

    private void Update()
    {
        HandleRightClickReturn();
    }

    // 使用 OnMouse* 方式（最简单、Collider2D 通用）
    private void OnMouseDown()
    {
        TryBeginDrag();
    }

    private void OnMouseDrag()
    {
        if (_dragging)
        {
            UpdateDrag();
        }
    }

    private void OnMouseUp()
    {
        if (_dragging)
        {
            EndDrag();
        }
    }
    public void BindLayout(DiceLayoutManager layout)
    {
        _layout = layout;
    }

    public void BindHome(Vector3 homePos)
    {
        _homePos = homePos;
        _hasHome = true;
    }

    public void SetLastValidPosition(Vector3 pos)
    {
        _lastValidPos = pos;
    }

    private void TryBeginDrag()
    {
        if (!CanStartDrag())
        {
            return;
        }

        _dragging = true;
        // The slot is read here, before the drop changes any of the grid's mappings.
        _dragBeginSlot = grid != null ? grid.GetSlotOfDie(transform) : -1;
        _dragOffset = transform.position - GetMouseWorld();
        SetSortingOrder(dragSortingOrder);
        EventBus.Publish(new DiceDragBeginEvent());
    }

    private void UpdateDrag()
    {
        transform.position = GetMouseWorld() + _dragOffset;
        NotifyLayoutChanged();
    }

    private void EndDrag()
    {
        _dragging = false;
        SetSortingOrder(_baseOrder);

        // The position is resolved before notifying, so the layout manager sees the final snapped
        // position.
        ResolveDropPosition();
        NotifyLayoutChanged();
        EventBus.Publish(new DiceDragEndEvent());
    }

    private void ResolveDropPosition()
    {
        if (grid == null)
        {
            transform.position = _lastValidPos;
            return;
        }

        if (grid.TrySnapOrSwap(transform.position, transform, out Vector3 snapPos))
        {
            transform.position = snapPos;
            _lastValidPos = snapPos;
            return;
        }
        // Reached when the drop is too far from any slot, or lands on an occupied slot while the
        // die is unassigned: go back to the starting slot if there was one, otherwise to the last
        // valid position.
        if (_dragBeginSlot >= 0 && grid.TryGetSlotPosition(_dragBeginSlot, out Vector3 back))
        {        
            transform.position = back;
            _lastValidPos = back;
            return;
        }
        transform.position = _lastValidPos;
    }

    public void ReturnToHome()
    {
        if (!_hasHome)
        {
            return;
        }
        // Frees the die's entry in the grid's tables so another die can take that slot; the grid
        // itself does not move the die.
        grid?.ReleaseDie(transform);
        transform.position = _homePos;
        _lastValidPos = _homePos;
        NotifyLayoutChanged();
    }

    private bool CanStartDrag()
    {
        if (_layoutLocked) { return false; }
        if (!_canDrag) { return false; }
        if (_layout != null && !_layout.CanEditLayout) { return false; }
        return true;
    }

    private void OnLayoutLockChanged(DiceLayoutLockChangedEvent e)
    {
        _layoutLocked = e.Locked;
    }

    /// <summary>
    /// A right-click return uses the same gating as starting a drag and is ignored while a drag is
    /// in progress.
    /// </summary>
    private void HandleRightClickReturn()
    {
        if (_dragging) { return; }
        if (!CanStartDrag()) { return; }
        if (!_hasHome) { return; }

        if (Input.GetMouseButtonDown(1) && IsMouseOverThisDie())
        {
            ReturnToHome();
        }
    }

    private void NotifyLayoutChanged()
    {
        _layout?.NotifyLayoutPossiblyChanged();
    }

    private void SetSortingOrder(int order)
    {
        if (_sr != null) { _sr.sortingOrder = order; }
    }

    private bool IsMouseOverThisDie()
    {
        if (_cam == null) { return false; }
        var w = _cam.ScreenToWorldPoint(Input.mousePosition);
        // A raycast with zero direction tests only the point under the cursor; the die counts only
        // if the single hit returned is its own collider.
        var hit = Physics2D.Raycast(w, Vector2.zero);
        return hit.collider != null && hit.collider.gameObject == gameObject;
    }

    private Vector3 GetMouseWorld()
    {
        if (_cam == null) { _cam = Camera.main; }
        var m = _cam.ScreenToWorldPoint(Input.mousePosition);
        // Keeps the die's own depth instead of the z value that ScreenToWorldPoint derives from
        // the camera.
        m.z = transform.position.z;
        return m;
    }
}
