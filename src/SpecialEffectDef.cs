using UnityEngine;

/// <summary>
/// An effect the player can pick in the choice phase; GameRuntimeData keeps the picked ones.
/// </summary>
[CreateAssetMenu(menuName = "Effects/Special Effect Def")]
public class SpecialEffectDef : ScriptableObject
{
}
