/*
 * Drives the game's phase machine from start menu and tutorial through the turn loop to the
 * victory or defeat screens. It reacts to EventBus events and publishes events that start or stop
 * rolls, lock the dice layout or request the next turn. Within gameplay a turn runs Idle, then
 * Dicing once GameRuntimeData accepts payment, then Mask on layout confirm, then WaitingNextTurn
 * once scored, optionally MakingChoice, and back to Idle through StartNextTurnFlow. Each handler
 * checks `state` first, so an event that arrives in the wrong phase is ignored. GameRuntimeData's
 * death flags choose Victory or Defeat after a score or a resolved choice.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Idle, Dicing, Mask, WaitingNextTurn and MakingChoice count as main gameplay (see
    /// IsInMainGameplay); the others are menu, tutorial or end screens.
    /// </summary>
    public enum GameState
    {
        StartMenu,
        Tutorial,
        Idle,
        Dicing,
        Mask,
        WaitingNextTurn,
        MakingChoice,
        Victory,
        Defeat,
    }

    /// <summary>
    /// Current phase. Only this class changes it, and every event handler reads it to decide
    /// whether to act.
    /// </summary>
    [SerializeField] private GameState state = GameState.StartMenu;
    public GameState State => state;

    [SerializeField] private bool playTutorialOnStart = true;

    [Header("Dependencies")]
    [SerializeField] private GameRuntimeData runtimeData;

    [Header("Boot Flow")]
    [SerializeField] private GameObject startMenuRoot;
    [SerializeField] private GameObject tutorialRoot;
    /// <summary>
    /// Gameplay objects that are hidden while the menu or tutorial shows and enabled when gameplay
    /// begins; null entries are skipped.
    /// </summary>
    [SerializeField] private List<GameObject> enableAfterTutorial = new();

    [Header("Win/Lose UI (optional)")]
    [SerializeField] private GameObject victoryRoot;
    [SerializeField] private GameObject defeatRoot;

    [Header("Choice Phase")]
    [SerializeField] private bool enableChoicePhase = false;
    /// <summary>
    /// With the choice phase on, a choice follows each turn whose id is a multiple of this value,
    /// e.g. 2 gives choices after turns 2, 4 and 6.
    /// </summary>
    [SerializeField, Min(1)] private int choiceEveryNRounds = 2;

    /// <summary>
    /// When set, Start and RestartGame skip the menu and tutorial and go straight into gameplay.
    /// </summary>
    [SerializeField] private bool playDirectly = false;

    /// <summary>
    /// Last id reported by TurnInfoChangedEvent; while it is still zero the choice phase cannot
    /// trigger.
    /// </summary>
    private int _currentTurnId;

    private Subscription _subTurnInfo;
    private Subscription _subChoiceResolved;
    private Subscription _subToggleRoll;
    private Subscription _subLayoutConfirm;
    private Subscription _subLayoutReset;
    private Subscription _subScored;
    private Subscription _subNextTurn;

    /// <summary>
    /// Each subscription is kept so OnDisable can dispose it; enabling again subscribes afresh.
    /// </summary>
    private void OnEnable()
    {
        _subToggleRoll = EventBus.Subscribe<DiceToggleRollEvent>(OnToggleRoll);
        _subLayoutConfirm = EventBus.Subscribe<DiceLayoutConfirmEvent>(_ => OnLayoutConfirmed());
        _subLayoutReset = EventBus.Subscribe<DiceLayoutResetEvent>(_ => OnLayoutReset());
        _subScored = EventBus.Subscribe<TurnScoredEvent>(OnTurnScored);
        _subNextTurn = EventBus.Subscribe<RequestNextTurnEvent>(_ => OnNextTurnPressed());
        _subTurnInfo = EventBus.Subscribe<TurnInfoChangedEvent>(e => _currentTurnId = e.TurnId);
        _subChoiceResolved = EventBus.Subscribe<EffectChoiceResolvedEvent>(_ => OnChoiceResolved());
    }

    private void OnDisable()
    {
        _subToggleRoll.Dispose();
        _subLayoutConfirm.Dispose();
        _subLayoutReset.Dispose();
        _subScored.Dispose();
        _subNextTurn.Dispose();
        _subTurnInfo.Dispose();
        _subChoiceResolved.Dispose();
    }

    private void Start()
    {
        if (playDirectly)
        {
            // 直接开局：只开游戏内容，起始/教程全关
            if (startMenuRoot != null) startMenuRoot.SetActive(false);
            if (tutorialRoot != null) tutorialRoot.SetActive(false);

            SetListActive(enableAfterTutorial, true);
            BeginGameplay();
            return;
        }

        // 正常流程：默认 StartMenu
        EnterStartMenu();
    }

    public void StartFromMenu()
    {
        // Ignored outside the start menu, so a repeated press cannot restart the flow.
        if (state != GameState.StartMenu) return;

        if (playTutorialOnStart)
            EnterTutorial();
        else
            FinishTutorial(); // 没教程就直接开局
    }

    public void FinishTutorial()
    {
        // 允许在 Tutorial 或 StartMenu 直接调用（Debug 用）
        if (state != GameState.Tutorial && state != GameState.StartMenu) return;

        if (startMenuRoot != null) startMenuRoot.SetActive(false);
        if (tutorialRoot != null) tutorialRoot.SetActive(false);

        SetListActive(enableAfterTutorial, true);
        BeginGameplay();
    }

    public void BackToMenu()
    {
        HideEndPanels();
        EnterStartMenu();
    }

    /// <summary>
    /// Both branches enable the gameplay list and call BeginGameplay; only the playDirectly branch
    /// also hides the menu and tutorial roots. BeginGameplay reinitialises runtime data, so a
    /// restart begins with initial gold and full health.
    /// </summary>
    public void RestartGame()
    {
        HideEndPanels();

        if (playDirectly)
        {
            if (startMenuRoot != null) startMenuRoot.SetActive(false);
            if (tutorialRoot != null) tutorialRoot.SetActive(false);

            SetListActive(enableAfterTutorial, true);
            BeginGameplay();
            return;
        }

        SetListActive(enableAfterTutorial, true);
        BeginGameplay();
    }

    /// <summary>
    /// Besides showing the menu, it publishes next-turn unavailable and layout unlocked, so
    /// listeners of those events drop whatever state was left from the last game.
    /// </summary>
    private void EnterStartMenu()
    {
        state = GameState.StartMenu;

        SetListActive(enableAfterTutorial, false);
        if (startMenuRoot != null) startMenuRoot.SetActive(true);
        if (tutorialRoot != null) tutorialRoot.SetActive(false);

        HideEndPanels();
        EventBus.Publish<NextTurnAvailabilityChangedEvent>(new NextTurnAvailabilityChangedEvent(false));
        EventBus.Publish<DiceLayoutLockChangedEvent>(new DiceLayoutLockChangedEvent(false));

        Debug.Log("[GameManager] Enter StartMenu");
    }

    private void EnterTutorial()
    {
        state = GameState.Tutorial;

        SetListActive(enableAfterTutorial, false);
        if (startMenuRoot != null) startMenuRoot.SetActive(false);
        if (tutorialRoot != null) tutorialRoot.SetActive(true);

        HideEndPanels();
        EventBus.Publish<NextTurnAvailabilityChangedEvent>(new NextTurnAvailabilityChangedEvent(false));
        EventBus.Publish<DiceLayoutLockChangedEvent>(new DiceLayoutLockChangedEvent(false));

        Debug.Log("[GameManager] Enter Tutorial");
    }

    /// <summary>
    /// InitGame runs before the state becomes Idle and the first turn is requested, so anything
    /// handling RequestStartNextTurnEvent runs after gold and health are reset.
    /// </summary>
    private void BeginGameplay()
    {
        HideEndPanels();

        EventBus.Publish<NextTurnAvailabilityChangedEvent>(new NextTurnAvailabilityChangedEvent(false));
        EventBus.Publish<DiceLayoutLockChangedEvent>(new DiceLayoutLockChangedEvent(false));

        if (runtimeData != null)
            runtimeData.InitGame();

        state = GameState.Idle;
        EventBus.Publish<RequestStartNextTurnEvent>(new RequestStartNextTurnEvent());

        Debug.Log("[GameManager] Begin Gameplay -> Idle, request first turn");
    }

    /// <summary>
    /// Victory and Defeat lock the layout and stop any running roll. Neither counts as main
    /// gameplay, so the gameplay handlers ignore further events until a restart or a return to the
    /// menu.
    /// </summary>
    private void EnterVictory()
    {
        state = GameState.Victory;

        EventBus.Publish<NextTurnAvailabilityChangedEvent>(new NextTurnAvailabilityChangedEvent(false));
        EventBus.Publish<DiceLayoutLockChangedEvent>(new DiceLayoutLockChangedEvent(true));
        EventBus.Publish<DiceRollStopEvent>(new DiceRollStopEvent());

        if (victoryRoot != null) victoryRoot.SetActive(true);
        if (defeatRoot != null) defeatRoot.SetActive(false);

        Debug.Log("[GameManager] Enter Victory");
    }

    private void EnterDefeat()
    {
        state = GameState.Defeat;

        EventBus.Publish<NextTurnAvailabilityChangedEvent>(new NextTurnAvailabilityChangedEvent(false));
        EventBus.Publish<DiceLayoutLockChangedEvent>(new DiceLayoutLockChangedEvent(true));
        EventBus.Publish<DiceRollStopEvent>(new DiceRollStopEvent());

        if (defeatRoot != null) defeatRoot.SetActive(true);
        if (victoryRoot != null) victoryRoot.SetActive(false);

        Debug.Log("[GameManager] Enter Defeat");
    }

    private void HideEndPanels()
    {
        if (victoryRoot != null) victoryRoot.SetActive(false);
        if (defeatRoot != null) defeatRoot.SetActive(false);
    }

    /// <summary>
    /// Static helper that tolerates a null list and null entries.
    /// </summary>
    private static void SetListActive(List<GameObject> list, bool active)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            var go = list[i];
            if (go != null) go.SetActive(active);
        }
    }

    private bool IsInMainGameplay()
    {
        return state == GameState.Idle
            || state == GameState.Dicing
            || state == GameState.Mask
            || state == GameState.WaitingNextTurn
            || state == GameState.MakingChoice;
    }

    /// <summary>
    /// The roll button toggles: in Idle it tries to start a roll, in Dicing it stops the roll, and
    /// every other phase ignores it.
    /// </summary>
    private void OnToggleRoll(DiceToggleRollEvent _)
    {
        if (!IsInMainGameplay()) return;
        if (state == GameState.MakingChoice) return;
        if (state == GameState.Mask || state == GameState.WaitingNextTurn) return;

        if (state == GameState.Idle)
        {
            TryEnterDicing();
            return;
        }

        if (state == GameState.Dicing)
        {
            ExitDicing();
            return;
        }
    }

    /// <summary>
    /// A roll must be paid through runtimeData. If payment fails, DiceRollDeniedEvent is published
    /// and the state stays Idle. Without runtimeData the roll starts for free.
    /// </summary>
    private void TryEnterDicing()
    {
        if (runtimeData != null)
        {
            if (!runtimeData.TryPayForNextRoll(out _, out _))
            {
                EventBus.Publish<DiceRollDeniedEvent>(new DiceRollDeniedEvent());
                return;
            }
        }

        state = GameState.Dicing;
        EventBus.Publish<DiceRollStartEvent>(new DiceRollStartEvent());
    }

    /// <summary>
    /// Stopping returns to Idle, so the player may roll again at the next, higher cost.
    /// </summary>
    private void ExitDicing()
    {
        state = GameState.Idle;
        EventBus.Publish<DiceRollStopEvent>(new DiceRollStopEvent());
    }

    /// <summary>
    /// Confirming from Idle or Dicing stops any roll and enters Mask, where the manager waits for
    /// TurnScoredEvent.
    /// </summary>
    private void OnLayoutConfirmed()
    {
        if (!IsInMainGameplay()) return;
        if (state == GameState.MakingChoice) return;
        if (state == GameState.Mask || state == GameState.WaitingNextTurn) return;

        if (state == GameState.Dicing)
            ExitDicing();

        state = GameState.Mask;
        Debug.Log("[GameManager] Enter Mask State (waiting layout manager lock/finalize)");
    }

    /// <summary>
    /// A reset is accepted in Idle, Dicing and Mask and returns to Idle with the layout unlocked.
    /// It is ignored once the turn is scored or during a choice.
    /// </summary>
    private void OnLayoutReset()
    {
        if (!IsInMainGameplay()) return;
        if (state == GameState.MakingChoice) return;
        if (state == GameState.WaitingNextTurn) return;

        if (state == GameState.Dicing)
            ExitDicing();

        state = GameState.Idle;
        EventBus.Publish<DiceLayoutLockChangedEvent>(new DiceLayoutLockChangedEvent(false));
        Debug.Log("[GameManager] Exit Mask State -> Idle");
    }

    /// <summary>
    /// Game over is checked before anything else, and player death wins the tie, so if both sides
    /// reach zero the result is Defeat. A repeated score while already WaitingNextTurn is dropped.
    /// </summary>
    private void OnTurnScored(TurnScoredEvent e)
    {
        if (!IsInMainGameplay()) return;

        if (runtimeData != null && runtimeData.IsGameOver)
        {
            if (runtimeData.IsPlayerDead) EnterDefeat();
            else if (runtimeData.IsDealerDead) EnterVictory();
            else EnterDefeat();
            return;
        }

        if (state == GameState.WaitingNextTurn) return;

        state = GameState.WaitingNextTurn;
        EventBus.Publish<NextTurnAvailabilityChangedEvent>(new NextTurnAvailabilityChangedEvent(true));

        Debug.Log($"[GameManager] Turn scored {e.Score}/{e.Target} success={e.Success}.");
    }

    /// <summary>
    /// Example with choices every 2 rounds: pressing next after turn 4 enters MakingChoice and
    /// publishes RequestEffectChoiceEvent, while after turn 3 it goes straight to
    /// StartNextTurnFlow.
    /// </summary>
    private void OnNextTurnPressed()
    {
        if (!IsInMainGameplay()) return;
        if (state != GameState.WaitingNextTurn) return;

        if (enableChoicePhase
            && choiceEveryNRounds > 0
            && _currentTurnId > 0
            && (_currentTurnId % choiceEveryNRounds) == 0)
        {
            state = GameState.MakingChoice;
            EventBus.Publish<RequestEffectChoiceEvent>(default);
            Debug.Log($"[GameManager] Enter MakingChoice after turn {_currentTurnId}");
            return;
        }

        StartNextTurnFlow();
    }

    /// <summary>
    /// Only answers a choice this manager requested. Game over is checked again, with the same
    /// Defeat-first order, before the next turn starts.
    /// </summary>
    private void OnChoiceResolved()
    {
        if (state != GameState.MakingChoice) return;

        if (runtimeData != null && runtimeData.IsGameOver)
        {
            if (runtimeData.IsPlayerDead) EnterDefeat();
            else if (runtimeData.IsDealerDead) EnterVictory();
            else EnterDefeat();
            return;
        }

        Debug.Log("[GameManager] Choice resolved, continue to next turn.");
        StartNextTurnFlow();
    }

    /// <summary>
    /// Clears next-turn availability, the layout lock and the per-turn roll count, so the new
    /// turn's first roll costs 0. It then returns to Idle and requests the next turn.
    /// </summary>
    private void StartNextTurnFlow()
    {
        EventBus.Publish<NextTurnAvailabilityChangedEvent>(new NextTurnAvailabilityChangedEvent(false));
        EventBus.Publish<DiceLayoutLockChangedEvent>(new DiceLayoutLockChangedEvent(false));

        if (runtimeData != null)
            runtimeData.ResetRollEconomyForTurn();

        state = GameState.Idle;
        EventBus.Publish<RequestStartNextTurnEvent>(new RequestStartNextTurnEvent());
    }

    /// <summary>
    /// Same as StartFromMenu with the tutorial forced on.
    /// </summary>
    public void GoToTutorial()
    {
        if (state != GameState.StartMenu) return;
        EnterTutorial();
    }
}
