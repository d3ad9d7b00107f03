using UnityEngine;

/// <summary>
/// Maps a die face value to its sprite.
/// </summary>
[System.Serializable]
public struct DiceFaceEntry
{
    public int value;
    public Sprite sprite;
}
