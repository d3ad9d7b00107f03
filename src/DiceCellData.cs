/// <summary>
/// One board cell of a snapshot: the die's value and its multiplier.
/// </summary>
[System.Serializable]
public struct DiceCellData
{
    public int value;
    public int dieMult;
}
