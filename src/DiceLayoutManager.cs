/*
 * Tracks each of the draggable dice against a recorded home position, publishes whether the layout
 * differs from those homes, and owns the lock that ends layout editing. Homes come from the scene
 * in Awake, are replaced by grid slot positions in Start, and are rebuilt on every TurnResetEvent.
 * Dice call NotifyLayoutPossiblyChanged after moving. Confirm and reset requests flip the lock,
 * and locking asks the grid for a board snapshot that goes out in DiceLayoutFinalizedEvent.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiceLayoutManager : MonoBehaviour
{
    [Header("Dice (9)")]
    [SerializeField] private List<DiceDraggable2D> dice = new List<DiceDraggable2D>(9);

    [SerializeField] private DiceGridManager grid;

    [Header("Home tolerance (dirty calc)")]
    [SerializeField, Min(0.001f)] private float homeEpsilon = 0.02f;

    /// <summary>
    /// Each die's home world position, which the dirty check measures against; destroyed dice stay
    /// as keys but are skipped, since Unity's == null is true for them.
    /// </summary>
    private readonly Dictionary<DiceDraggable2D, Vector3> _home = new Dictionary<DiceDraggable2D, Vector3>();

    private bool _dirty;
    private bool _locked;

    private Subscription _subConfirm;
    private Subscription _subReset;
    private Subscription _subTurnReset;

    public bool Locked => _locked;

    // ✅ back-compat：骰子已放置後禁止改向（拖曳/換面）
    public bool CanEditLayout => !_locked;

    private void Awake()
    {
        _home.Clear();
        foreach (var d in dice)
        {
            if (d == null) continue;

            _home[d] = d.transform.position;
            d.BindLayout(this);
            d.BindHome(_home[d]);
            d.SetLastValidPosition(_home[d]);
        }

        // Forced so listeners receive the starting dirty and lock states even though neither has
        // changed.
        RecalcDirtyAndPublish(force: true);
        EventBus.Publish(new DiceLayoutLockChangedEvent(_locked));
    }

    private void Start()
    {
        if (grid != null)
        {
            // Runs in Start, after every Awake has recorded the homes. The slot positions then
            // replace those homes, as ResetAllDiceToGrid does on each turn reset.
            grid.InitializeDiceToSlots(dice);
            foreach (var d in dice)
            {
                if (d == null) continue;
                _home[d] = d.transform.position;
                d.BindHome(_home[d]);
            }
        }
    }

    private void OnEnable()
    {
        _subConfirm = EventBus.Subscribe<DiceLayoutConfirmEvent>(_ => SetLocked(true));
        _subReset = EventBus.Subscribe<DiceLayoutResetEvent>(_ => SetLocked(false));
        _subTurnReset = EventBus.Subscribe<TurnResetEvent>(_ => ResetAllDiceToGrid());
    }


    private void OnDisable()
    {
        _subConfirm.Dispose();
        _subReset.Dispose();
        _subTurnReset.Dispose();

    }

    public void SetLocked(bool locked)
    {
        Debug.Log($"[DiceLayoutManager] SetLocked({locked}) current={_locked} grid={(grid ? grid.name : "NULL")}");

        // Repeating the current state does nothing, so a second confirm while locked publishes no
        // second snapshot.
        if (_locked == locked) return;
        _locked = locked;

        EventBus.Publish(new DiceLayoutLockChangedEvent(_locked));

        // ✅ 鎖定時發布快照（grid 只是來源）
        if (_locked && grid != null)
        {
            DiceBoardSnapshot snap = grid.BuildSnapshot();
            Debug.Log("[DiceLayoutManager] Publish DiceLayoutFinalizedEvent");
            EventBus.Publish(new DiceLayoutFinalizedEvent(snap));
        }
        else if (_locked)
        {
            Debug.LogWarning("[DiceLayoutManager] Locked but grid is NULL, cannot finalize snapshot");
        }
    }

    public void NotifyLayoutPossiblyChanged()
    {
        if (_locked) return;
        RecalcDirtyAndPublish(force: false);
    }

    public Vector3 GetHome(DiceDraggable2D d)
    {
        // A die that was never registered gets its own current position back, so for such a die
        // home and position always agree.
        return _home.TryGetValue(d, out var home) ? home : d.transform.position;
    }

    private void RecalcDirtyAndPublish(bool force)
    {
        // With homeEpsilon 0.02, a die 0.03 from home sets anyMoved and ends the scan; a die
        // exactly 0.02 away does not count, because the test is strict.
        bool anyMoved = false;

        foreach (var kv in _home)
        {
            var d = kv.Key;
            if (d == null) continue;

            if (Vector3.Distance(d.transform.position, kv.Value) > homeEpsilon)
            {
                anyMoved = true;
                break;
            }
        }

        // Without force, an event goes out only on a change: if _dirty is already true and another
        // die moves, nothing is published.
        if (force || anyMoved != _dirty)
        {
            _dirty = anyMoved;
            EventBus.Publish(new DiceLayoutDirtyChangedEvent(_dirty));
        }
    }

    private void ResetAllDiceToHome()
    {
        _locked = false;
        EventBus.Publish(new DiceLayoutLockChangedEvent(false));

        // ✅ 清空 grid slot occupant（不改骰子位置）
        if (grid != null) grid.ClearAll();

        foreach (var kv in _home)
        {
            var d = kv.Key;
            if (d == null) continue;

            Vector3 home = kv.Value;
            d.transform.position = home;

            d.BindHome(home);
            d.SetLastValidPosition(home);
        }

        RecalcDirtyAndPublish(force: true);
        EventBus.Publish(new RequestDiceVisualRefreshEvent());

        Debug.Log("[DiceLayoutManager] TurnReset -> dice back to home + request visual refresh");
    }
    private void ResetAllDiceToGrid()
    {
        // Set directly rather than through SetLocked, so the lock-false event goes out even when
        // already unlocked, and no snapshot is built.
        _locked = false;
        EventBus.Publish(new DiceLayoutLockChangedEvent(false));

        // ✅ 重置到 grid 的 slot 位置（自動清除之前的 occupant 記錄）
        if (grid != null)
        {
            grid.InitializeDiceToSlots(dice);
        }
        else
        {
            Debug.LogWarning("[DiceLayoutManager] TurnReset -> grid is NULL, cannot reset to grid");
        }

        // ✅ 更新 _home 字典為新的 slot 位置
        _home.Clear();
        // Clearing first drops dice that are no longer in the list; without a grid, the homes are
        // simply the current positions.
        foreach (var d in dice)
        {
            if (d == null) continue;
            _home[d] = d.transform.position;
            d.BindHome(_home[d]);
            d.SetLastValidPosition(_home[d]);
        }

        // Forced so the clean state is announced every turn; every die now sits on its home, so
        // the value is false.
        RecalcDirtyAndPublish(force: true);
        // DiceManager answers this by re-applying its stored face values to the sprites.
        EventBus.Publish(new RequestDiceVisualRefreshEvent());

        Debug.Log("[DiceLayoutManager] TurnReset -> dice reset to grid slots + request visual refresh");
    }

}
