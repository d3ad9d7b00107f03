/*
 * Serializable value copy of a 3x3 board: nine cells, read by index.
 */
using System;
using UnityEngine;

[Serializable]
public class DiceBoardSnapshot
{
    public DiceCellData[] cells = new DiceCellData[9];

    public DiceCellData Get(int idx) => cells[idx];
}
