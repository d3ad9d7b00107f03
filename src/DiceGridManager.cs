/*
 * Holds the two-way mapping between slot indices and dice transforms for a list of slot centres,
 * and is the only code that changes that mapping. A dragged die calls TrySnapOrSwap to take the
 * nearest slot within snapRadius, which pushes any occupant into the dragger's old slot.
 * ReleaseDie and ClearAll remove entries, and InitializeDiceToSlots fills slots in list order.
 * BuildSnapshot reads the mapping into nine value cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DiceGridManager : MonoBehaviour
{
    [Header("Slot Centers (9)")]
    [SerializeField] private List<Transform> slots = new List<Transform>(9);

    [Header("Snap")]
    [SerializeField, Min(0.01f)] private float snapRadius = 0.8f;

    /// <summary>
    /// The two dictionaries are kept as inverses of each other: every method that writes one also
    /// writes the other.
    /// </summary>
    private readonly Dictionary<int, Transform> _slotToDie = new Dictionary<int, Transform>();
    private readonly Dictionary<Transform, int> _dieToSlot = new Dictionary<Transform, int>();

    public bool TrySnapOrSwap(Vector3 dropPos, Transform die, out Vector3 snapPos)
    {
        snapPos = default;
        if (die == null) { return false; }
        if (slots == null || slots.Count == 0) { return false; }

        // 找最近槽位
        int nearest = -1;
        float best = float.MaxValue;
        for (int i = 0; i < slots.Count; i++)
        {
            var t = slots[i];
            if (t == null) { continue; }
            // The distance is measured in 3D, so a difference in z also counts against the snap
            // radius.
            float d = Vector3.Distance(dropPos, t.position);
            if (d < best)
            {
                best = d;
                nearest = i;
            }
        }
        // With snapRadius 0.8, a drop 0.9 from the closest centre returns false and leaves both
        // tables unchanged.
        if (nearest < 0 || best > snapRadius) { return false; }

        int from = GetSlotOfDie(die);
        bool swapped = false;

        // If another die holds the target, a swap happens only when the dragged die has its own
        // slot; an unassigned die cannot displace one, and false is returned.
        if (_slotToDie.TryGetValue(nearest, out Transform other) && other != null && other != die)
        {
            if (from < 0)
            {
                return false;
            }
            _slotToDie[from] = other;
            _dieToSlot[other] = from;
            // The displaced die is moved here, while the dragged die is positioned by the caller
            // from snapPos.
            other.position = slots[from].position;
            swapped = true;
        }

        // Without a swap the old slot is emptied; dropping a die back onto its own slot removes
        // that key and then adds it again.
        if (!swapped && from >= 0) { _slotToDie.Remove(from); }

        _slotToDie[nearest] = die;
        _dieToSlot[die] = nearest;

        snapPos = slots[nearest].position;
        return true;
        
    }


    public int GetSlotOfDie(Transform die)
    {
        if (die == null) { return -1; }
        return _dieToSlot.TryGetValue(die, out int idx) ? idx : -1;
    }

    // 若该槽位上有骰子则返回骰子 Transform，否则返回 null
    public Transform GetDieAtSlot(int slotIndex)
    {
        if (slotIndex < 0 || slots == null || slotIndex >= slots.Count)
        {
            return null;
        }
        return _slotToDie.TryGetValue(slotIndex, out var t) ? t : null;
    }

    // 槽位总数（便于外部循环）
    public int SlotCount => slots == null ? 0 : slots.Count;

    public bool IsGridFull()
    {
        // Compares occupied entries with the list length, so a null slot transform still counts
        // toward the total.
        return _slotToDie.Count == (slots != null ? slots.Count : 0);
    }

    // 释放骰子的槽位占用（仅逻辑表标记，不移动物体）
    public void ReleaseDie(Transform die)
    {
        if (die == null) { return; }
        if (_dieToSlot.TryGetValue(die, out int slot))
        {
            _dieToSlot.Remove(die);
            if (_slotToDie.TryGetValue(slot, out var cur) && cur == die)
            {
                _slotToDie.Remove(slot);
            }
        }
    }

    /// <summary>
    /// Always reads slots 0 to 8 whatever slots.Count is. Empty slots and dice without
    /// DiceRuntimeData become value 0 with multiplier 1, and any multiplier below 1 is raised to 1.
    /// </summary>
    public DiceBoardSnapshot BuildSnapshot()
    {
        var snap = new DiceBoardSnapshot();
        if (snap.cells == null || snap.cells.Length != 9)
        {
            snap.cells = new DiceCellData[9];
        }

        for (int i = 0; i < 9; i++)
        {
            var tr = GetDieAtSlot(i);
            if (tr == null)
            {
                snap.cells[i] = new DiceCellData { value = 0, dieMult = 1 };
                continue;
            }
            var data = tr.GetComponent<DiceRuntimeData>();
            if (data == null)
            {
                snap.cells[i] = new DiceCellData { value = 0, dieMult = 1 };
                continue;
            }
            snap.cells[i] = new DiceCellData
            {
                value = data.value,
                dieMult = Mathf.Max(1, data.dieMult)
            };
        }
        return snap;
    }

    public void ClearAll()
    {
        _slotToDie.Clear();
        _dieToSlot.Clear();
    }
public void InitializeDiceToSlots(IList<DiceDraggable2D> dice)
    {
        ClearAll();

        // Dice beyond the slot count are left where they are and unassigned; a null entry leaves
        // its slot empty instead of shifting the later dice.
        int count = Mathf.Min(dice.Count, slots.Count);

        for (int i = 0; i < count; ++i)
        {
            var die = dice[i];
            if (die == null) { continue; }
            _slotToDie[i] = die.transform;
            _dieToSlot[die.transform] = i;
            Vector3 pos = slots[i].position;
            die.transform.position = pos;
            die.SetLastValidPosition(pos);
        }

        Debug.Log("[DiceGridManager] Initialized dice into grid");
    }

    public bool TryGetSlotPosition(int slotIndex, out Vector3 pos)
    {
        pos = default;
        if (slots == null) { return false; }
        if (slotIndex < 0 || slotIndex >= slots.Count) { return false; }
        if (slots[slotIndex] == null) { return false; }
        pos = slots[slotIndex].position;
        return true;
    }

}
