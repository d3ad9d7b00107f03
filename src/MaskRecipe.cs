/*
 * Asset that lists how many copies of each piece a round offers, plus a selection weight.
 * TotalArea sums cell count times copies and skips entries with no piece; for example, three
 * copies of a 3-cell piece give 9.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Mask/Mask Recipe")]
public class MaskRecipe : ScriptableObject
{
    [System.Serializable]
    public struct Entry
    {
        public MaskPieceDef piece;
        [Min(1)] public int count; // 这一局提供几块这种图形
    }

    [Min(1)] public int weight = 1;
    public List<Entry> entries = new();

    public int TotalArea()
    {
        int sum = 0;
        foreach (var e in entries)
        {
            if (e.piece != null)
            {
                sum += e.piece.Area * e.count;
            }
        }
        return sum;
    }
}
