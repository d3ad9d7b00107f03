/*
 * Declares the event payloads sent through EventBus, each marked with IGameEvent directly or
 * through its request or state sub-interfaces. EventBus routes by the exact type given to Publish,
 * so each class or struct here is its own channel, and the marker interfaces do not group them for
 * subscribers. Payload fields are set once in constructors, and empty types carry only the fact
 * that they were sent. DiceLayoutManager answers the confirm, reset and turn-reset events, while
 * DiceManager answers roll start, roll stop, turn reset and visual refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using static ScoringBreakdownEvent;

/// <summary>
/// The events up to EffectChoiceResolvedEvent are structs, so each publish copies them. The rest are
/// classes.
/// </summary>
public struct ExpectedValidCellsChangedEvent : IGameEvent
{
    public float ExpectedValidCells;
    public ExpectedValidCellsChangedEvent(float expectedValidCells) => ExpectedValidCells = expectedValidCells;
}

public struct ScoringRevealFinishedEvent : IGameEvent
{
    public int TurnId;
    public ScoringRevealFinishedEvent(int turnId) => TurnId = turnId;
}

public struct GoldGainedEvent : IGameEvent
{
    public int Amount;
    public GoldGainedEvent(int amount) => Amount = amount;
}

public struct EffectChoiceOptionsEvent : IGameEvent
{
    /// <summary>
    /// Copying the struct copies only the reference, so every subscriber sees the same list and
    /// changes to it are shared.
    /// </summary>
    public List<SpecialEffectDef> Options;
    public EffectChoiceOptionsEvent(List<SpecialEffectDef> options) => Options = options;
}

public struct EffectChoicePickedEvent : IGameEvent
{
    public SpecialEffectDef Picked;
    public EffectChoicePickedEvent(SpecialEffectDef picked) => Picked = picked;
}

/// <summary>
/// Empty structs; only the event type matters.
/// </summary>
public struct RequestEffectChoiceEvent : IGameEvent { }

public struct EffectChoiceResolvedEvent : IGameEvent { }

/* ========= 2) Request（請求事件）=========
 * 由 UI / Slot / HotKey 發出，交給 Manager / System 決策是否執行。
 * 現在是 event class，Publish 時請用 new：
 *   EventBus.Publish(new DiceToggleRollEvent());
 */

public sealed class DiceToggleRollEvent : IGameRequestEvent { }
/// <summary>
/// DiceLayoutManager locks the layout on this and, if its grid is set, publishes the board
/// snapshot.
/// </summary>
public sealed class DiceLayoutConfirmEvent : IGameRequestEvent { }
/// <summary>
/// Unlocks the layout without moving any die.
/// </summary>
public sealed class DiceLayoutResetEvent : IGameRequestEvent { }
public sealed class RequestNextTurnEvent : IGameRequestEvent { }

/* ========= 3) 狀態事件 / 系統事件 ========= */
public sealed class TurnResetEvent : IGameStateEvent { }

public sealed class RequestStartNextTurnEvent : IGameStateEvent { }


/* ========= 3.5) 骰子擲骰事件 ========= */
public sealed class DiceRollStartEvent : IGameEvent { } // 開始（或重新開始）擲骰
/// <summary>
/// DiceManager ignores this unless rolling; otherwise it stops and publishes DiceRollResultEvent.
/// </summary>
public sealed class DiceRollStopEvent : IGameEvent { }  // 停止擲骰 → 定骰
public sealed class DiceRollResultEvent : IGameEvent    // 停下來後的骰面值結果
{
    /// <summary>
    /// readonly fixes only the reference; a subscriber can still change elements, and later
    /// subscribers would see those changes.
    /// </summary>
    public readonly int[] Values; // index 0..8 → 對應骰盤 slot
    public DiceRollResultEvent(int[] values) => Values = values;
}

public sealed class DiceRollCountChangedEvent : IGameEvent
{
    /// <summary>
    /// The rolls left. Nothing sends it: the roll count goes out as RollCountChangedEvent.
    /// </summary>
    public readonly int Remaining;
    public DiceRollCountChangedEvent(int remaining) { Remaining = remaining; }
}

public sealed class DiceRollDeniedEvent : IGameEvent { } // 次數用完

/* ========= 3.6) 骰盤排序（Per-Die Layout）事件 ========= */
public sealed class DiceDragBeginEvent : IGameEvent { }
public sealed class DiceDragEndEvent : IGameEvent { }

public sealed class DiceLayoutDirtyChangedEvent : IGameEvent
{
    /// <summary>
    /// True when at least one die lies more than DiceLayoutManager's homeEpsilon from its home.
    /// </summary>
    public readonly bool IsDirty;
    public DiceLayoutDirtyChangedEvent(bool isDirty) { IsDirty = isDirty; }
}

public sealed class DiceLayoutLockChangedEvent : IGameEvent
{
    /// <summary>
    /// Also sent on each turn reset even when already unlocked, so the same value can arrive twice
    /// in a row.
    /// </summary>
    public readonly bool Locked;
    public DiceLayoutLockChangedEvent(bool locked) { Locked = locked; }
}

public sealed class DiceLayoutFinalizedEvent : IGameEvent
{
    /// <summary>
    /// Built by the grid at the moment of locking, so it reflects the layout at that instant.
    /// </summary>
    public readonly DiceBoardSnapshot Board;
    public DiceLayoutFinalizedEvent(DiceBoardSnapshot board) { Board = board; }
}

public sealed class MaskGeneratedEvent : IGameEvent
{
    public readonly MaskTypes.Result Mask;
    public MaskGeneratedEvent(MaskTypes.Result mask) { Mask = mask; }
}

public sealed class TurnTargetChangedEvent : IGameEvent
{
    public readonly int Target;
    public TurnTargetChangedEvent(int target) => Target = target;
}

public sealed class TurnScoredEvent : IGameEvent
{
    public readonly int Score;
    public readonly int Target;
    /// <summary>
    /// Passed in by the publisher and not derived from Score and Target here.
    /// </summary>
    public readonly bool Success;

    public TurnScoredEvent(int score, int target, bool success)
    {
        Score = score;
        Target = target;
        Success = success;
    }
}
public sealed class ScoringBreakdownEvent : IGameEvent
{
    public readonly int Target;   // ✅ 本回合目標
    public readonly int Total;    // ✅ 本回合總分
    public readonly bool Success;
    public readonly List<ScoreTerm> Terms;

    public ScoringBreakdownEvent(int target, int total, bool success, List<ScoreTerm> terms)
    {
        Target = target;
        Total = total;
        Success = success;
        Terms = terms;
    }

    /// <summary>
    /// A value type, so assigning to a field of Terms[i] does not compile; a changed copy must be
    /// written back into the list.
    /// </summary>
    public struct ScoreTerm
    {
        public int idx;
        public int diceValue;
        public int maskMult;
        public int dieMult;
        public int subtotal;
    }
}




public sealed class TurnInfoChangedEvent : IGameEvent
{
    public readonly int TurnId;
    public readonly int Target;

    public TurnInfoChangedEvent(int turnId, int target)
    {
        TurnId = turnId;
        Target = target;
    }
}

// ===== 血量事件 =====
public sealed class HealthChangedEvent : IGameEvent
{
    /// <summary>
    /// Names which side's health changed; Current and Max belong to that side.
    /// </summary>
    public enum Who { Player, Dealer }
    public readonly Who Target;
    public readonly int Current;
    public readonly int Max;

    public HealthChangedEvent(Who target, int current, int max)
    {
        Target = target;
        Current = current;
        Max = max;
    }
}

public sealed class GoldChangedEvent : IGameEvent
{
    public readonly int Gold;

    public GoldChangedEvent(int gold)
    {
        Gold = gold;
        // Logs on every construction, whether or not the event is published.
        Debug.Log($"[GoldChangedEvent] New gold amount: {gold}");
    }
}

// ===== NextTurn 中央燈號 =====
public sealed class NextTurnAvailabilityChangedEvent : IGameStateEvent
{
    public readonly bool Visible;

    public NextTurnAvailabilityChangedEvent(bool visible)
    {
        Visible = visible;
    }
}

/// <summary>
/// Lets Unity serialize RoundData and show it in the inspector when it is a field of a serialized
/// object.
/// </summary>
[System.Serializable]
public class RoundData
{
    public string roundKey;                 // e.g. "A1-Bronze"
    public int target;                      // 目標分數（UI 會顯示）
    public List<MaskPieceDef> poolTypes;    // ✅ 新：本回合遮罩組合（新 shape 資料）
    public string pickedComboName;          // debug用(可空)
    public float difficulty;
    public float expectedValidCells;
}


public sealed class RoundDataChangedEvent : IGameEvent
{
    /// <summary>
    /// RoundData is a class, so subscribers get the publisher's instance and share any changes made
    /// to it.
    /// </summary>
    public readonly RoundData Data;
    public RoundDataChangedEvent(RoundData data) => Data = data;
}

public sealed class PlayerMaskPoolChangedEvent : IGameEvent
{
    /// <summary>
    /// A read-only view, so subscribers cannot add or remove pieces through it.
    /// </summary>
    public readonly IReadOnlyList<MaskPieceDef> Types;
    public PlayerMaskPoolChangedEvent(IReadOnlyList<MaskPieceDef> types) => Types = types;
}






/* ========= 3.5) HUD 同步事件 ========= */

public sealed class RequestHUDSyncEvent : IGameEvent { }
/// <summary>
/// Sent by DiceLayoutManager after a turn reset; DiceManager redraws its stored face values when it
/// arrives.
/// </summary>
public sealed class RequestDiceVisualRefreshEvent : IGameEvent { }
public sealed class RollCountChangedEvent : IGameEvent
{
    public readonly int CountThisTurn;
    public RollCountChangedEvent(int countThisTurn) => CountThisTurn = countThisTurn;
}
public sealed class NextRollCostChangedEvent : IGameEvent
{
    public readonly int NextCost;
    public NextRollCostChangedEvent(int nextCost) => NextCost = nextCost;
}
public sealed class DiceRollPaidEvent : IGameEvent
{
    public readonly int RollIndex; // 這是第幾次（1,2,3...）
    public readonly int Cost;      // 扣了多少
    public DiceRollPaidEvent(int rollIndex, int cost) { RollIndex = rollIndex; Cost = cost; }
}

/* ========= 3.6) Shop（商店）事件 ========= */

public sealed class RequestOpenShopEvent : IGameStateEvent { }
public sealed class RequestExitShopEvent : IGameStateEvent { }
