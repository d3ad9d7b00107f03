/*
 * Holds the run's gold, player and dealer health, the per-turn roll count and collected special
 * effects, and publishes each change on the EventBus. GameManager calls InitGame when a game
 * begins, TryPayForNextRoll before each roll and ResetRollEconomyForTurn between turns;
 * TurnResetEvent also resets the roll count. PublishAll resends the whole snapshot on enable, on
 * RequestHUDSyncEvent and after an effect is added.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameRuntimeData : MonoBehaviour
{
    [Header("Gold")]
    [SerializeField] private int initialGold = 20;
    /// <summary>
    /// InitGame overwrites this with initialGold.
    /// </summary>
    [SerializeField] private int gold = 20;

    [Header("Health - Player")]
    [SerializeField] private int playerMax = 30;
    [SerializeField] private int playerCur = 30;

    [Header("Health - Dealer")]
    [SerializeField] private int dealerMax = 30;
    [SerializeField] private int dealerCur = 30;

    [Header("Roll Economy (per turn)")]
    [SerializeField] private int rollCountThisTurn = 0;

    [Header("Special Effects (runtime)")]
    [SerializeField] private List<SpecialEffectDef> activeEffects = new();

    public int Gold => gold;
    public int PlayerCur => playerCur;
    public int PlayerMax => playerMax;
    public int DealerCur => dealerCur;
    public int DealerMax => dealerMax;
    public int RollCountThisTurn => rollCountThisTurn;
    /// <summary>
    /// Health at or below zero counts as dead, and IsGameOver is true as soon as either side is
    /// dead.
    /// </summary>
    public bool IsPlayerDead => playerCur <= 0;
    public bool IsDealerDead => dealerCur <= 0;
    public bool IsGameOver => IsPlayerDead || IsDealerDead;

    public IReadOnlyList<SpecialEffectDef> ActiveEffects => activeEffects;

    public void AddEffect(SpecialEffectDef def)
    {
        if (def == null) return;
        activeEffects.Add(def);
        Debug.Log("[RuntimeData] Added effect: " + def.name);
        PublishAll();
    }

    private Subscription _subTurnReset;
    private Subscription _subHudSync;

    private void OnEnable()
    {
        _subTurnReset = EventBus.Subscribe<TurnResetEvent>(_ => ResetRollEconomyForTurn());
        _subHudSync = EventBus.Subscribe<RequestHUDSyncEvent>(_ => PublishAll());
        PublishAll();
    }

    private void OnDisable()
    {
        _subTurnReset.Dispose();
        _subHudSync.Dispose();
    }

    /// <summary>
    /// Cost doubles with each roll after the first: index 1 or lower is free, 2 costs 2, 3 costs 4,
    /// 4 costs 8.
    /// </summary>
    public int GetRollCost(int rollIndex)
    {
        if (rollIndex <= 1) return 0;
        return 1 << (rollIndex - 1);
    }

    public int GetNextRollCost()
    {
        return GetRollCost(rollCountThisTurn + 1);
    }

    public bool CanAfford(int cost)
    {
        return gold >= cost;
    }

    /// <summary>
    /// Example: with 3 gold after one roll, roll #2 costs 2 and leaves 1 gold and a count of 2.
    /// Roll #3 would cost 4 and is refused with nothing changed, though the out values still report
    /// the attempted index and cost.
    /// </summary>
    public bool TryPayForNextRoll(out int rollIndex, out int cost)
    {
        rollIndex = rollCountThisTurn + 1;
        cost = GetRollCost(rollIndex);
        Debug.Log($"Attempting to pay for roll #{rollIndex} with cost {cost}. Current gold: {gold}");
        if (!CanAfford(cost)) return false;

        gold -= cost;
        rollCountThisTurn++;

        EventBus.Publish(new GoldChangedEvent(gold));
        EventBus.Publish(new RollCountChangedEvent(rollCountThisTurn));
        EventBus.Publish(new NextRollCostChangedEvent(GetNextRollCost()));
        EventBus.Publish(new DiceRollPaidEvent(rollIndex, cost));

        return true;
    }

    /// <summary>
    /// Restores starting gold, clears the roll count and refills both health values to their maxima
    /// before republishing everything.
    /// </summary>
    public void InitGame()
    {
        gold = initialGold;
        rollCountThisTurn = 0;

        // 每次开新局重置血量
        playerCur = playerMax;
        dealerCur = dealerMax;

        PublishAll();
    }

    public void ResetRollEconomyForTurn()
    {
        rollCountThisTurn = 0;
        EventBus.Publish(new RollCountChangedEvent(rollCountThisTurn));
        EventBus.Publish(new NextRollCostChangedEvent(GetNextRollCost()));
    }

    /// <summary>
    /// Non-positive amounts are ignored, so this only ever raises gold.
    /// </summary>
    public void AddGold(int amount)
    {
        if (amount <= 0) return;
        gold += amount;

        EventBus.Publish(new GoldChangedEvent(gold));
        EventBus.Publish(new GoldGainedEvent(amount));
    }

    /// <summary>
    /// A zero or negative amount succeeds without touching gold. A shortfall fails and leaves gold
    /// unchanged.
    /// </summary>
    public bool TrySpendGold(int amount)
    {
        if (amount <= 0) return true;
        if (gold < amount) return false;
        gold -= amount;
        Debug.Log($"Spent {amount} gold, remaining: {gold}");
        EventBus.Publish(new GoldChangedEvent(gold));
        return true;
    }

    /// <summary>
    /// Max is kept at 1 or more and current is clamped into 0..max, e.g. (40, 30) gives 30/30 and
    /// (5, 0) gives 1/1.
    /// </summary>
    public void SetPlayerHealth(int cur, int max)
    {
        playerMax = Mathf.Max(1, max);
        playerCur = Mathf.Clamp(cur, 0, playerMax);
        EventBus.Publish(new HealthChangedEvent(HealthChangedEvent.Who.Player, playerCur, playerMax));
    }

    public void SetDealerHealth(int cur, int max)
    {
        dealerMax = Mathf.Max(1, max);
        dealerCur = Mathf.Clamp(cur, 0, dealerMax);
        EventBus.Publish(new HealthChangedEvent(HealthChangedEvent.Who.Dealer, dealerCur, dealerMax));
    }

    /// <summary>
    /// Non-positive damage is ignored. Health stops at 0, which is exactly where IsPlayerDead turns
    /// true.
    /// </summary>
    public void DamagePlayer(int amount)
    {
        if (amount <= 0) return;
        playerCur = Mathf.Max(0, playerCur - amount);
        EventBus.Publish(new HealthChangedEvent(HealthChangedEvent.Who.Player, playerCur, playerMax));
    }

    public void DamageDealer(int amount)
    {
        if (amount <= 0) return;
        dealerCur = Mathf.Max(0, dealerCur - amount);
        EventBus.Publish(new HealthChangedEvent(HealthChangedEvent.Who.Dealer, dealerCur, dealerMax));
    }

    public void PublishAll()
    {
        EventBus.Publish(new GoldChangedEvent(gold));
        EventBus.Publish(new HealthChangedEvent(HealthChangedEvent.Who.Player, playerCur, playerMax));
        EventBus.Publish(new HealthChangedEvent(HealthChangedEvent.Who.Dealer, dealerCur, dealerMax));
        EventBus.Publish(new RollCountChangedEvent(rollCountThisTurn));
        EventBus.Publish(new NextRollCostChangedEvent(GetNextRollCost()));
    }
}
