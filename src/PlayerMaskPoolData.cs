using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's mask pool for the round. Setting it announces PlayerMaskPoolChangedEvent.
/// </summary>
[CreateAssetMenu(menuName = "Mask/Player Mask Pool Data")]
public class PlayerMaskPoolData : ScriptableObject
{
    [SerializeField] private List<MaskPieceDef> types = new();

    public IReadOnlyList<MaskPieceDef> Types => types;

    public void SetTypes(IReadOnlyList<MaskPieceDef> newTypes)
    {
        types = newTypes != null ? new List<MaskPieceDef>(newTypes) : new List<MaskPieceDef>();
        EventBus.Publish(new PlayerMaskPoolChangedEvent(types));
    }
}
