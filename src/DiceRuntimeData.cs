/*
 * Holds a die's face value and multiplier, which DiceManager writes.
 */
using UnityEngine;

public class DiceRuntimeData : MonoBehaviour
{
    [Range(1, 6)] public int value = 1;

    // 骰子倍率
    [Min(1)] public int dieMult = 1;
}
