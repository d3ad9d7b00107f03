using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = GameManager.GameState;

/// <summary>One test for each job of the game, through the scene that the start builds.</summary>
public class JobTests
{
    [Fact]
    public void StartGameShowsTheStartMenuAndPlaysTheMusic()
    {
        var play = new Play();
        Assert.Equal(State.StartMenu, play.Game.State);
        Assert.True(play.Obj("StartMenu").activeInHierarchy);
        Assert.False(play.Obj("HUD").activeInHierarchy);
        Assert.True(EngineHost.IsClickable(play.Obj("StartButton").GetComponent<Button>()));
        Assert.Contains("[speaker] play 'bgmClip' (loop)", play.Speaker());
    }

    [Fact]
    public void StartMenuRaisesTheTitlesThenOpensTheTutorialOrGoesStraightToPlay()
    {
        var play = new Play();
        var title = (RectTransform)play.Obj("Title0").transform;
        float y = title.anchoredPosition.y;
        play.Click("StartButton");
        play.Wait(0.3f);
        Assert.Equal(State.StartMenu, play.Game.State);
        play.Wait(0.6f);
        Assert.Equal(y + 160f, title.anchoredPosition.y, 2);
        Assert.Equal(State.Tutorial, play.Game.State);
        Assert.True(play.Obj("Tutorial").activeInHierarchy);

        var noTutorial = new Play(p => Play.Set(p.Game, "playTutorialOnStart", false));
        noTutorial.Game.StartFromMenu();
        Assert.Equal(State.Idle, noTutorial.Game.State);
        Assert.False(noTutorial.Obj("StartMenu").activeInHierarchy);

        var direct = new Play(p => Play.Set(p.Game, "playDirectly", true));
        Assert.Equal(State.Idle, direct.Game.State);
        Assert.Equal("Turn 1", direct.Text("TurnText"));
    }

    [Fact]
    public void TutorialRevealsRowsUnlocksConfirmWhenAllAgreedAndBeginsGameplayAfterTheHold()
    {
        var play = new Play();
        play.Click("StartButton");
        play.Wait(0.8f + 0.5f);
        Assert.Equal(1, play.ActiveChildren("Steps"));
        play.Wait(0.4f);
        Assert.Equal(2, play.ActiveChildren("Steps"));
        play.Wait(0.5f);
        Assert.Equal(3, play.ActiveChildren("Steps"));
        play.Wait(0.3f);

        play.Click("AgreeButton");
        play.Click("AgreeButton");
        Assert.NotNull(EngineHost.Click("ConfirmFileButton"));
        play.Click("AgreeButton");
        play.Click("ConfirmFileButton");
        Assert.True(play.Obj("Fingerprint").activeInHierarchy);
        play.Wait(1.5f);
        Assert.Equal(State.Tutorial, play.Game.State);
        play.Wait(0.6f);

        Assert.Equal(State.Idle, play.Game.State);
        Assert.True(play.Obj("HUD").activeInHierarchy && play.Obj("Die0").activeInHierarchy);
        Assert.Equal(("20", "30 / 30", "30 / 30"), (play.Text("GoldText"), play.Text("PlayerHpText"), play.Text("DealerHpText")));
        Assert.Equal("Turn 1", play.Text("TurnText"));
    }

    [Fact]
    public void TurnStartShowsTurnTargetPoolAndExpectationWithDiceOnTheGridShowingOne()
    {
        var play = new Play();
        play.BeginGameplay();
        Assert.Equal(("Turn 1", "Target: 8"), (play.Text("TurnText"), play.Text("TargetText")));
        Assert.Equal("EV(ValidCells): 9.00", play.Text("ExpectedText"));
        Assert.Equal(new[] { "icon-Bar" }, play.Children<Image>("PoolIcons").Select(i => i.sprite.name));
        for (int i = 0; i < 9; i++)
        {
            Assert.Equal(GameScene.SlotPosition(i), play.Die(i).position);
            Assert.Equal("face-1", play.Die(i).GetComponent<SpriteRenderer>().sprite.name);
        }
    }

    [Fact]
    public void RollIsFreeFirstChangesFacesWhileRollingAndStopFixesTheValues()
    {
        var play = new Play();
        play.BeginGameplay();
        var results = Play.Record<DiceRollResultEvent>();
        play.Click("RollButton");
        Assert.Equal((State.Dicing, 20), (play.Game.State, play.Runtime.Gold));
        var faces = Enumerable.Range(0, 10).Select(_ => { play.Wait(0.1f); return string.Join(",", play.DiceValues()); }).Distinct();
        Assert.True(faces.Count() > 5);

        play.Click("RollButton");
        Assert.Equal(State.Idle, play.Game.State);
        var values = play.DiceValues();
        Assert.Equal(values, Assert.Single(results).Values);
        play.Wait(0.5f);
        Assert.Equal(values, play.DiceValues());
        Assert.Equal(values.Select(v => $"face-{v}"), Enumerable.Range(0, 9).Select(i => play.Die(i).GetComponent<SpriteRenderer>().sprite.name));

        play.Click("RollButton");
        Assert.Equal(18, play.Runtime.Gold);
    }

    [Fact]
    public void ArrangeDiceSnapsSwapsReturnsAndSendsHomeButNotWhileRollingOrLocked()
    {
        var play = new Play();
        play.BeginGameplay();
        Vector3 slot0 = GameScene.SlotPosition(0), slot1 = GameScene.SlotPosition(1), slot2 = GameScene.SlotPosition(2);

        Play.Drag(slot0, slot1 + new Vector3(0.3f, 0.2f, 0));
        Assert.Equal((slot1, slot0), (play.Die(0).position, play.Die(1).position));

        Play.Drag(slot1, new Vector2(6, 4));
        Assert.Equal(slot1, play.Die(0).position);

        // Home is the die's slot at the turn's start; the die then holds no slot.
        EngineHost.RightClick(slot1);
        Assert.Equal(slot0, play.Die(0).position);
        var grid = play.Get<DiceGridManager>();
        Assert.Equal(-1, grid.GetSlotOfDie(play.Die(0)));
        Assert.Null(grid.GetDieAtSlot(1));

        // A die with no slot dropped onto a taken one goes back; onto a free one it snaps.
        Play.Drag(slot0, slot2);
        Assert.Equal((slot0, slot2), (play.Die(0).position, play.Die(2).position));
        Play.Drag(slot0, slot1);
        Assert.Equal(1, grid.GetSlotOfDie(play.Die(0)));

        play.Click("RollButton");
        Play.Drag(slot2, slot1);
        Assert.Equal(slot2, play.Die(2).position);
        play.Click("RollButton");
        play.Click("ConfirmButton");
        Play.Drag(slot2, slot1);
        EngineHost.RightClick(slot2);
        Assert.Equal(slot2, play.Die(2).position);
    }

    [Fact]
    public void ConfirmLocksTheLayoutTilesAMaskThatSlidesInAndTakesTheSnapshot()
    {
        var play = new Play();
        play.BeginGameplay();
        var masks = Play.Record<MaskGeneratedEvent>();
        var boards = Play.Record<DiceLayoutFinalizedEvent>();
        play.Click("RollButton");
        play.Click("RollButton");
        play.Click("ConfirmButton");

        Assert.Equal(State.Mask, play.Game.State);
        Assert.True(play.Get<DiceLayoutManager>().Locked);
        var mask = Assert.Single(masks).Mask;
        Assert.Equal(3, mask.placements.Count);
        Assert.All(mask.placements, p => Assert.Same(GameScene.Pieces.Bar, p.piece));
        var root = play.Obj("MaskRoot").transform;
        Assert.Equal(3, root.childCount);
        Assert.Equal("mask-Bar", root.GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(root.position.y > 5f);
        play.Wait(0.5f);
        Assert.Equal(Vector3.zero, root.position);

        Assert.Equal(play.DiceValues(), Assert.Single(boards).Board.cells.Select(c => c.value));
    }

    [Fact]
    public void UndoLayoutFromTheMaskStateUnlocksAndConfirmingAgainMakesANewMask()
    {
        var play = new Play();
        play.BeginGameplay();
        var masks = Play.Record<MaskGeneratedEvent>();
        play.Click("RollButton");
        play.Click("ResetButton");
        var values = play.DiceValues();
        play.Wait(0.3f);
        Assert.Equal(State.Idle, play.Game.State);
        Assert.Equal(values, play.DiceValues());

        play.Click("ConfirmButton");
        play.Click("ResetButton");
        Assert.Equal(State.Idle, play.Game.State);
        Assert.False(play.Get<DiceLayoutManager>().Locked);

        Play.Drag(GameScene.SlotPosition(0), GameScene.SlotPosition(1));
        Assert.Equal(GameScene.SlotPosition(1), play.Die(0).position);

        play.Click("ConfirmButton");
        Assert.Equal(State.Mask, play.Game.State);
        Assert.Equal(2, masks.Count);
    }

    [Fact]
    public void ScoringRevealsOneRowAtATimeThenPaysOutAndShowsNextTurn()
    {
        var play = new Play();
        play.BeginGameplay();
        var breakdowns = Play.Record<ScoringBreakdownEvent>();
        var scored = Play.Record<TurnScoredEvent>();
        play.Click("ConfirmButton");

        var e = Assert.Single(breakdowns);
        Assert.Equal((8, 9, true, 9), (e.Target, e.Total, e.Success, e.Terms.Count));
        Assert.Contains("SUCCESS", play.Text("ResultText"));
        play.Wait(0.3f);
        int shown = play.ActiveChildren("Rows");
        Assert.InRange(shown, 1, 3);
        Assert.Empty(scored);

        Assert.True(play.WaitFor(() => scored.Count > 0));
        Assert.Equal(10, play.ActiveChildren("Rows"));
        Assert.Equal("<b>Total Score: 9</b>", play.Obj("Rows").transform.GetChild(9).GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal(("21 / 30", "30 / 30", "21"), (play.Text("DealerHpText"), play.Text("PlayerHpText"), play.Text("GoldText")));
        Assert.Equal("+1", play.Text("GoldPopup(Clone)"));
        play.Wait(0.4f);
        var next = play.Obj("NextTurnButton");
        Assert.True(EngineHost.IsClickable(next.GetComponent<Button>()));
        Assert.Equal(new Vector2(0, -450), ((RectTransform)next.transform).anchoredPosition);
    }

    [Fact]
    public void NextTurnStartsTheNextTurnWithAFreeRollAndResetsMaskResultAndDice()
    {
        var play = new Play(p => Play.Set(p.Runtime, "dealerMax", 500));
        play.BeginGameplay();
        play.Click("RollButton");
        play.Click("RollButton");
        play.Click("RollButton");
        play.Click("RollButton");
        play.PlayTurn();
        int gold = play.Runtime.Gold;
        play.Click("NextTurnButton");

        Assert.Equal(("Turn 2", "Target: 9", 0), (play.Text("TurnText"), play.Text("TargetText"), play.Runtime.RollCountThisTurn));
        Assert.Equal("", play.Text("ResultText"));
        Assert.All(Enumerable.Range(0, 9), i => Assert.Equal("face-1", play.Die(i).GetComponent<SpriteRenderer>().sprite.name));
        play.Wait(1f);
        Assert.Equal(0, play.Obj("MaskRoot").transform.childCount);
        play.Click("RollButton");
        Assert.Equal(gold, play.Runtime.Gold);
    }

    [Fact]
    public void EffectChoiceEveryTwoTurnsAddsThePickAndStartsTheNextTurn()
    {
        var play = new Play();
        play.BeginGameplay();
        play.PlayTurn();
        play.Click("NextTurnButton");
        Assert.False(play.Obj("EffectOptions").activeInHierarchy);
        play.PlayTurn();
        play.Click("NextTurnButton");

        Assert.Equal(State.MakingChoice, play.Game.State);
        Assert.Equal(3, play.ActiveChildren("EffectOptions"));
        play.Click("Lucky Dice");
        Assert.Equal("Lucky Dice", Assert.Single(play.Runtime.ActiveEffects).name);
        Assert.False(play.Obj("EffectOptions").activeInHierarchy);
        Assert.Equal(("Turn 3", State.Idle), (play.Text("TurnText"), play.Game.State));
    }

    [Fact]
    public void VictoryShowsTheEndPanelRestartBeginsAtTurnOneAndBackToMenuShowsTheMenu()
    {
        var play = new Play(p => Play.Set(p.Runtime, "dealerMax", 5));
        play.BeginGameplay();
        play.PlayTurn();
        Assert.Equal(State.Victory, play.Game.State);
        Assert.True(play.Obj("Victory").activeInHierarchy);

        play.Click("RestartButton");
        Assert.Equal((State.Idle, "Turn 1", "5 / 5"), (play.Game.State, play.Text("TurnText"), play.Text("DealerHpText")));
        Assert.False(play.Obj("Victory").activeInHierarchy);
        play.PlayTurn();
        Assert.Equal(State.Victory, play.Game.State);
        play.Click("MenuButton");
        Assert.Equal(State.StartMenu, play.Game.State);
        Assert.True(play.Obj("StartMenu").activeInHierarchy);
        Assert.False(play.Obj("HUD").activeInHierarchy);
    }

    [Fact]
    public void HealthAndGoldShowOnBothBarsTheHudAndTheGoldText()
    {
        var play = new Play();
        play.BeginGameplay();
        play.Runtime.DamagePlayer(10);
        play.Runtime.DamageDealer(30);
        play.Runtime.AddGold(5);
        Assert.Equal(("20 / 30", "20 / 30", "0 / 30", "0 / 30", "25"),
            (play.Text("PlayerHpText"), play.Text("HudPlayerHpText"), play.Text("DealerHpText"), play.Text("HudDealerHpText"), play.Text("GoldText")));
        float Fill(string name) => play.Obj(name).GetComponent<Image>().fillAmount;
        Assert.Equal((2f / 3f, 2f / 3f, 0f, 0f), (Fill("PlayerHpFill"), Fill("HudPlayerHpFill"), Fill("DealerHpFill"), Fill("HudDealerHpFill")));
    }

    [Fact]
    public void SoundFollowsTheTurn()
    {
        var play = new Play();
        play.BeginGameplay();
        play.Click("RollButton");
        play.Click("RollButton");
        play.PlayTurn();
        play.Click("NextTurnButton");
        play.Wait(0.3f);
        var expected = new[]
        {
            "play 'bgmClip' (loop)", "play 'uiClick' once", "play 'diceRollLoop' (loop)", "play 'uiClick' once",
            "stop 'diceRollLoop'", "play 'diceRollFinish' once", "play 'uiClick' once", "play 'maskMove' once",
            "play 'scoringLoop' (loop)", "stop 'scoringLoop'", "play 'scoringFinish' once", "play 'goldAdd' once",
            "play 'uiClick' once", "play 'maskMove' once",
        };
        Assert.Equal(expected.Select(s => "[speaker] " + s), play.Speaker());
    }

    [Fact]
    public void LetterboxFitsTheCameraTo16By9WithBlackBars()
    {
        var play = new Play();
        var camera = play.Obj("Main Camera").GetComponent<Camera>();
        try
        {
            Screen.SetResolution(2560, 1080, false);
            EngineHost.Step();
            Assert.Equal((0.125f, 0f, 0.75f, 1f), (camera.rect.x, camera.rect.y, camera.rect.width, camera.rect.height));
            Screen.SetResolution(1080, 1080, false);
            EngineHost.Step();
            Assert.Equal((0f, 0.21875f, 1f, 0.5625f), (camera.rect.x, camera.rect.y, camera.rect.width, camera.rect.height));
        }
        finally
        {
            Screen.SetResolution(1920, 1080, false);
        }
        var bars = play.Obj("[BlackBarsBackgroundCamera]").GetComponent<Camera>();
        Assert.Equal((1f, CameraClearFlags.SolidColor, 0, 90f, 100f), (bars.rect.width, bars.clearFlags, bars.cullingMask, bars.depth, camera.depth));
        Assert.Same(camera, Camera.main);
    }
}
