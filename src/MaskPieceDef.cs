/*
 * Asset that defines one mask piece shape: its cells in local grid coordinates, each with score
 * and multiplier bytes, plus the icon and final sprites shown for it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Mask/Mask Piece Def")]
public class MaskPieceDef : ScriptableObject
{
    public string id;

    // 不同形状绑定不同贴图
    [Header("UI")]
    public Sprite icon;
    
    
    [Header("World / Final")]
    public Sprite finalSprite;

    public List<Cell> cells = new();

    /// <summary>
    /// The cell count, or 0 when the list is null.
    /// </summary>
    public int Area => cells?.Count ?? 0;

    // 给工具用：验证是否有重复
    public void Validate()
    {
        // Only logs duplicate coordinates; the list itself is left unchanged.
        HashSet<Vector2Int> set = new();
        foreach (var c in cells)
        {
            if (!set.Add(c.local))
            {
                Debug.LogError($"{name}: duplicated cell {c.local}");
            }
        }
    }

    [System.Serializable]
    public struct Cell
    {
        public Vector2Int local; // 局部坐标
        public byte score01; // 0/1：对键子加分
        public byte mult;    // 对键子加乘
    }
}
