/*
 * Drives the built game scene through its buttons and event bus to pin down the core rules: the
 * doubling roll cost and its refusal when gold runs short, the requests each GameManager phase
 * ignores, defeat taking precedence when both sides die, and how a finalized layout becomes a
 * score. Recorders are created before the events they should catch.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using State = GameManager.GameState;

/// <summary>The rules that the jobs rest on: roll costs, phases, and scoring.</summary>
public class RuleTests
{
    [Fact]
    public void RollsCostNothingThenTwoFourEightAndADeniedRollChangesNothing()
    {
        var play = new Play();
        play.BeginGameplay();
        var paid = Play.Record<DiceRollPaidEvent>();
        // Each pair of clicks records one payment, so the pairs make four rolls; 0 + 2 + 4 + 8 =
        // 14 leaves 6 gold, so the scene starts with 20.
        foreach (int _ in Enumerable.Range(0, 4))
        {
            play.Click("RollButton");
            play.Click("RollButton");
        }
        Assert.Equal(new[] { 0, 2, 4, 8 }, paid.Select(p => p.Cost));
        Assert.Equal(6, play.Runtime.Gold);

        var denied = Play.Record<DiceRollDeniedEvent>();
        var started = Play.Record<DiceRollStartEvent>();
        // The next cost, 16, exceeds the 6 gold left, so the click is refused and gold, roll count
        // and Idle state are unchanged.
        play.Click("RollButton");
        Assert.Equal((1, 0, 6, 4, State.Idle), (denied.Count, started.Count, play.Runtime.Gold, play.Runtime.RollCountThisTurn, play.Game.State));
        Assert.Equal(16, play.Runtime.GetNextRollCost());
    }

    [Fact]
    public void GameManagerIgnoresRequestsOutsideTheirPhase()
    {
        // A 500-health dealer survives every score here, so the phases can be walked without the
        // game ending.
        var play = new Play(p => Play.Set(p.Runtime, "dealerMax", 500));
        EventBus.Publish(new DiceToggleRollEvent());
        EventBus.Publish(new DiceLayoutConfirmEvent());
        Assert.Equal((State.StartMenu, 0), (play.Game.State, play.Runtime.RollCountThisTurn));

        play.BeginGameplay();
        // The next-turn request is ignored at this point, so the turn text stays at Turn 1.
        EventBus.Publish(new RequestNextTurnEvent());
        Assert.Equal("Turn 1", play.Text("TurnText"));
        play.Click("ConfirmButton");
        EventBus.Publish(new DiceToggleRollEvent());
        Assert.Equal((State.Mask, 0), (play.Game.State, play.Runtime.RollCountThisTurn));

        Assert.True(play.WaitFor(() => play.Game.State == State.WaitingNextTurn));
        // After scoring, neither a layout reset nor a roll toggle reopens rolling, and a resolved
        // effect choice does not move the state.
        EventBus.Publish(new DiceLayoutResetEvent());
        EventBus.Publish(new DiceToggleRollEvent());
        Assert.Equal((State.WaitingNextTurn, 0), (play.Game.State, play.Runtime.RollCountThisTurn));
        EventBus.Publish(new EffectChoiceResolvedEvent());
        Assert.Equal(State.WaitingNextTurn, play.Game.State);
    }

    [Fact]
    public void AScoreThatLeavesBothSidesDeadIsADefeat()
    {
        // The player is already at zero health while the turn's score succeeds against a 5-health
        // dealer; defeat wins.
        var play = new Play(p => Play.Set(p.Runtime, "dealerMax", 5));
        play.BeginGameplay();
        play.Runtime.SetPlayerHealth(0, 30);
        Assert.True(play.PlayTurn().Success);
        Assert.Equal(State.Defeat, play.Game.State);
        Assert.True(play.Obj("Defeat").activeInHierarchy);
        Assert.False(play.Obj("Victory").activeInHierarchy);
    }

    private static MaskTypes.Result Mask(params (int idx, byte mult)[] scoring)
    {
        var mask = new MaskTypes.Result();
        foreach (var (idx, mult) in scoring)
        {
            mask.score01[idx] = 1;
            mask.mult[idx] = mult;
        }
        return mask;
    }

    /// <summary>
    /// Values go in row order; only the centre die, index 4, has a die multiplier of 3.
    /// </summary>
    private static DiceBoardSnapshot Board(params int[] values)
    {
        var board = new DiceBoardSnapshot();
        for (int i = 0; i < 9; i++) board.cells[i] = new DiceCellData { value = values[i], dieMult = i == 4 ? 3 : 1 };
        return board;
    }

    [Fact]
    public void ScoringCountsScoringCellsAppliesOneOutcomePerTurnAndDropsAnUndoneResult()
    {
        var play = new Play(p => Play.Set(p.Runtime, "dealerMax", 500));
        play.BeginGameplay();
        var breakdowns = Play.Record<ScoringBreakdownEvent>();
        var scored = Play.Record<TurnScoredEvent>();

        // Target 8: cells 0 (6 x 1), 4 (2 x 2 x die 3) = 18, cell 8 does not score.
        EventBus.Publish(new MaskGeneratedEvent(Mask((0, 1), (4, 2))));
        EventBus.Publish(new DiceLayoutFinalizedEvent(Board(6, 5, 5, 5, 2, 5, 5, 5, 5)));
        var e = Assert.Single(breakdowns);
        Assert.Equal(new[] { (0, 6, 1, 1, 6), (4, 2, 2, 3, 12) }, e.Terms.Select(t => (t.idx, t.diceValue, t.maskMult, t.dieMult, t.subtotal)));
        Assert.Equal((18, true), (e.Total, e.Success));

        // Undoing the layout before the reveal ends drops the result.
        EventBus.Publish(new DiceLayoutLockChangedEvent(false));
        // The layout was unlocked before the reveal finished, so the pending result is dropped.
        EventBus.Publish(new ScoringRevealFinishedEvent(1));
        Assert.Empty(scored);

        // Exactly the target succeeds: the dealer loses the total, once.
        EventBus.Publish(new DiceLayoutFinalizedEvent(Board(2, 5, 5, 5, 1, 5, 5, 5, 5)));
        // Cell 0 gives 2 x 1 x 1 = 2 and the centre 1 x 2 x 3 = 6, a total of 8.
        Assert.True(breakdowns[1].Success);
        // A reveal-finished event carrying 2 is ignored in the first turn; the first carrying 1
        // applies the outcome and the repeat does not.
        EventBus.Publish(new ScoringRevealFinishedEvent(2));
        Assert.Empty(scored);
        EventBus.Publish(new ScoringRevealFinishedEvent(1));
        EventBus.Publish(new ScoringRevealFinishedEvent(1));
        Assert.Equal(8, Assert.Single(scored).Score);
        Assert.Equal((492, 30, 20), (play.Runtime.DealerCur, play.Runtime.PlayerCur, play.Runtime.Gold));

        // A miss hurts the player by the shortfall.
        play.Click("NextTurnButton");
        EventBus.Publish(new MaskGeneratedEvent(Mask((0, 1))));
        EventBus.Publish(new DiceLayoutFinalizedEvent(Board(2, 6, 6, 6, 6, 6, 6, 6, 6)));
        EventBus.Publish(new ScoringRevealFinishedEvent(2));
        Assert.False(scored[1].Success);
        // Losing 7 on a score of 2 puts the second turn's target at 9.
        Assert.Equal((492, 23), (play.Runtime.DealerCur, play.Runtime.PlayerCur));
    }
}
