using System.Collections.Generic;
using UnityEngine;
using static ScoringBreakdownEvent;

/// <summary>
/// Runs the turns: each one starts with its round's target and mask pool, the locked board is scored
/// against the generated mask, and the outcome is applied once the breakdown has been revealed.
/// </summary>
public class RoundManager : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private GameRuntimeData runtimeData;
    [SerializeField] private PlayerMaskPoolData playerMaskPool;

    [Header("Rounds (the last one repeats)")]
    [SerializeField] private List<RoundData> rounds = new();

    private int _turnId;
    private RoundData _round;
    private MaskTypes.Result _mask;
    /// <summary>
    /// The scored result waiting for its reveal to finish; undoing the layout drops it.
    /// </summary>
    private ScoringBreakdownEvent _pending;
    private bool _applied;

    private Subscription _subStartTurn;
    private Subscription _subMask;
    private Subscription _subFinalized;
    private Subscription _subRevealFinished;
    private Subscription _subLock;
    private Subscription _subHudSync;

    private void OnEnable()
    {
        _subStartTurn = EventBus.Subscribe<RequestStartNextTurnEvent>(_ => StartNextTurn());
        _subMask = EventBus.Subscribe<MaskGeneratedEvent>(e => _mask = e.Mask);
        _subFinalized = EventBus.Subscribe<DiceLayoutFinalizedEvent>(OnLayoutFinalized);
        _subRevealFinished = EventBus.Subscribe<ScoringRevealFinishedEvent>(OnRevealFinished);
        _subLock = EventBus.Subscribe<DiceLayoutLockChangedEvent>(e => { if (!e.Locked) _pending = null; });
        _subHudSync = EventBus.Subscribe<RequestHUDSyncEvent>(_ => OnHUDSync());
    }

    private void OnDisable()
    {
        _subStartTurn.Dispose();
        _subMask.Dispose();
        _subFinalized.Dispose();
        _subRevealFinished.Dispose();
        _subLock.Dispose();
        _subHudSync.Dispose();
    }

    private int Target => _round != null ? _round.target : 0;

    private void StartNextTurn()
    {
        _turnId++;
        _round = rounds.Count > 0 ? rounds[Mathf.Min(_turnId, rounds.Count) - 1] : null;
        _mask = null;
        _pending = null;
        _applied = false;

        EventBus.Publish(new TurnResetEvent());
        if (playerMaskPool != null)
            playerMaskPool.SetTypes(_round?.poolTypes);

        EventBus.Publish(new TurnInfoChangedEvent(_turnId, Target));
        EventBus.Publish(new TurnTargetChangedEvent(Target));
        EventBus.Publish(new RoundDataChangedEvent(_round));
        Debug.Log($"[RoundManager] Turn {_turnId} starts, target {Target}");
    }

    /// <summary>
    /// One term per cell whose mask score01 is 1. The result is kept as pending before it is published,
    /// since a text-only breakdown reports its reveal finished at once.
    /// </summary>
    private void OnLayoutFinalized(DiceLayoutFinalizedEvent e)
    {
        if (_turnId == 0 || e.Board == null) return;

        var terms = new List<ScoreTerm>();
        int total = 0;
        for (int i = 0; i < 9; i++)
        {
            if (_mask == null || _mask.score01[i] != 1) continue;

            var cell = e.Board.Get(i);
            var term = new ScoreTerm { idx = i, diceValue = cell.value, maskMult = _mask.mult[i], dieMult = cell.dieMult };
            term.subtotal = term.diceValue * term.maskMult * term.dieMult;
            total += term.subtotal;
            terms.Add(term);
        }

        _pending = new ScoringBreakdownEvent(Target, total, total >= Target, terms);
        EventBus.Publish(_pending);
    }

    private void OnRevealFinished(ScoringRevealFinishedEvent e)
    {
        if (_pending == null || _applied || e.TurnId != _turnId) return;

        var result = _pending;
        _pending = null;
        _applied = true;

        if (runtimeData != null)
        {
            if (result.Success)
            {
                runtimeData.DamageDealer(result.Total);
                runtimeData.AddGold(result.Total - result.Target);
            }
            else
            {
                runtimeData.DamagePlayer(result.Target - result.Total);
            }
        }

        EventBus.Publish(new TurnScoredEvent(result.Total, result.Target, result.Success));

        // A restarted game begins at turn 1.
        if (runtimeData != null && runtimeData.IsGameOver)
            _turnId = 0;
    }

    private void OnHUDSync()
    {
        if (_turnId > 0)
            EventBus.Publish(new TurnInfoChangedEvent(_turnId, Target));
    }
}
