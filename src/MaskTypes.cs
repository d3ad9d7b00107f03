using System.Collections.Generic;
using UnityEngine;

public static class MaskTypes
{
    /// <summary>
    /// A tiled 3x3 mask, cell index = y*3+x: whether each cell scores, its multiplier, and the pieces
    /// placed.
    /// </summary>
    public class Result
    {
        public byte[] score01 = new byte[9];
        public byte[] mult = new byte[9];
        public List<Placement> placements = new List<Placement>();
    }

    [System.Serializable]
    public struct Placement
    {
        public MaskPieceDef piece;
        public Vector2Int offset;
    }
}
