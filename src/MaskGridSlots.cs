/*
 * Maps the nine mask cell indices to scene positions through assigned slot transforms. GetWorldPos
 * falls back to this object's position for a bad or empty index, while GetSlot returns null for an
 * out-of-range index.
 */
using UnityEngine;

public class MaskGridSlots : MonoBehaviour
{
    [Header("Assign 9 slot transforms in index order (0..8)")]
    [SerializeField] private Transform[] slots = new Transform[9];

    public bool IsValid()
    {
        if (slots == null || slots.Length != 9) return false;
        for (int i = 0; i < 9; i++)
            if (slots[i] == null) return false;
        return true;
    }

    public Vector3 GetWorldPos(int index)
    {
        if (slots == null || index < 0 || index >= slots.Length || slots[index] == null)
            return transform.position;
        return slots[index].position;
    }

    // 可选：用于旋转对齐
    public Transform GetSlot(int index)
    {
        if (slots == null || index < 0 || index >= slots.Length) return null;
        return slots[index];
    }
}
