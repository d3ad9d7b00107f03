/*
 * Builds the whole game scene in code and wires each component's serialized fields by name through
 * EngineHost.SetField, returning the root that Program hands to EngineHost.Load. Build creates the
 * camera first, then a Systems object holding the managers, a Canvas with every panel, the dice
 * grid and the mask, and sets the cross-references at the end. Some builders share state through
 * their arguments, so their order inside Build matters. BuildDice fills the slot list that
 * BuildMask later reads, and BuildHud hands out the MaskPoolUI that BuildMask needs. One
 * PlayerMaskPoolData asset goes to both the mask system and the round manager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part: builds the game's scene from its own components, wired as their fields say, under an
/// inactive root for EngineHost.Load. Prefabs are kept under an inactive holder, so they never wake. Art and
/// sounds are named placeholders.
/// </summary>
public static class GameScene
{
    /// <summary>World centre of grid slot i: x = i % 3, y = i / 3, the bottom row first.</summary>
    public static Vector3 SlotPosition(int i) => new Vector3(-5.5f + 1.5f * (i % 3), -1.5f + 1.5f * (i / 3), 0f);

    public static GameObject Build()
    {
        var scene = new GameObject("Scene");
        // Deactivating the root before anything is added to it means that, under Unity's rules, no
        // child component gets Awake or OnEnable until the root is activated. By then every Set
        // below has run, which matters because several scripts subscribe to events in OnEnable.
        scene.SetActive(false);
        var prefabs = Node("Prefabs", scene.transform);
        prefabs.SetActive(false);

        // The camera comes first, so Camera.main is there when the dice wake.
        var cam = Node("Main Camera", scene.transform, 0, 0, -10);
        var camera = cam.AddComponent<Camera>();
        cam.AddComponent<PrologueAspectBox>().targetCamera = camera;

        var systems = Node("Systems", scene.transform);
        var runtime = systems.AddComponent<GameRuntimeData>();
        var game = systems.AddComponent<GameManager>();
        var audio = systems.AddComponent<AudioManager>();
        // Each string is both the AudioManager field it is stored in and the name of its
        // placeholder clip, so what the speaker prints matches the field.
        foreach (var clip in new[] { "uiClick", "diceRollLoop", "diceRollFinish", "maskMove", "goldAdd", "scoringLoop", "scoringFinish", "bgmClip" })
            Set(audio, clip, new AudioClip(clip));
        var rounds = systems.AddComponent<RoundManager>();
        var effects = systems.AddComponent<EffectChoiceManager>();

        var canvas = Node("Canvas", scene.transform);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        canvas.AddComponent<GraphicRaycaster>();

        var startMenu = BuildStartMenu(canvas.transform, game);
        var tutorial = BuildTutorial(canvas.transform, prefabs.transform, game);
        // Empty here: BuildDice fills it with the nine slot transforms and BuildMask reads the
        // same list, so the dice must be built first.
        var slots = new List<Transform>();
        var dice = BuildDice(scene.transform, slots);
        // poolUI is the MaskPoolUI added to the HUD; it goes on to BuildMask, which is why the HUD
        // is built before the mask.
        var hud = BuildHud(canvas.transform, prefabs.transform, out var poolUI);
        // This one asset goes to MaskSystemController in BuildMask and to RoundManager below.
        // RoundManager calls SetTypes on it at each turn start, so both hold the same object.
        var pool = ScriptableObject.CreateInstance<PlayerMaskPoolData>();
        pool.name = "PlayerMaskPool";
        var mask = BuildMask(scene.transform, slots, poolUI, pool);
        var controls = BuildDiceControls(canvas.transform);
        var choice = BuildEffectChoice(canvas.transform, prefabs.transform);
        // Victory and defeat differ only in object name and title text; both start inactive.
        var victory = BuildEndPanel(canvas.transform, "Victory", "VICTORY");
        var defeat = BuildEndPanel(canvas.transform, "Defeat", "DEFEAT");

        Set(game, "runtimeData", runtime);
        Set(game, "startMenuRoot", startMenu);
        Set(game, "tutorialRoot", tutorial);
        Set(game, "enableAfterTutorial", new List<GameObject> { hud, dice, mask, controls, choice });
        Set(game, "victoryRoot", victory);
        Set(game, "defeatRoot", defeat);
        Set(game, "enableChoicePhase", true);
        Set(game, "choiceEveryNRounds", 2);

        Set(effects, "runtimeData", runtime);
        // Three distinct effects against EffectChoiceManager's default optionCount of 3, so every
        // offer contains all three and only their order is random.
        Set(effects, "effects", new List<SpecialEffectDef> { Effect("Lucky Dice"), Effect("Thick Skin"), Effect("Gold Rush") });

        Set(rounds, "runtimeData", runtime);
        Set(rounds, "playerMaskPool", pool);
        // RoundManager takes rounds[min(turn, 4) - 1]: turn 1 gets R1, turn 3 gets R3, and turn 6
        // still gets R4. When its turn starts, a round's pieces are copied into the player mask
        // pool, and its number becomes the score target.
        Set(rounds, "rounds", new List<RoundData>
        {
            Round("R1", 8, Pieces.Bar),
            Round("R2", 9, Pieces.Domino, Pieces.Dot),
            Round("R3", 24, Pieces.Bar, Pieces.Domino, Pieces.Dot),
            Round("R4", 32, Pieces.L, Pieces.Dot, Pieces.Bar, Pieces.Domino),
        });
        return scene;
    }

    private static GameObject BuildStartMenu(Transform canvas, GameManager game)
    {
        var root = Node("StartMenu", canvas);
        var titles = new List<RectTransform>();
        for (int i = 0; i < 3; i++)
            titles.Add((RectTransform)Picture($"Title{i}", root.transform, $"title-{i}", 0, 300 - 100 * i).transform);
        var ui = root.AddComponent<StartMenuUI>();
        Set(ui, "gameManager", game);
        Set(ui, "startButton", Button("StartButton", root.transform, "Start", 0, -200));
        Set(ui, "titleImages", titles);
        return root;
    }

    private static GameObject BuildTutorial(Transform canvas, Transform prefabs, GameManager game)
    {
        var root = Node("Tutorial", canvas);
        // Hidden at start; GameManager receives it as tutorialRoot.
        root.SetActive(false);
        var steps = Node("Steps", root.transform, 0, 200);
        var confirmRoot = Node("ConfirmFile", root.transform, 0, -200);
        // The button sits under its own root, which TutorialManager receives as confirmFileRoot;
        // deactivating that root hides the button along with it.
        var confirm = Button("ConfirmFileButton", confirmRoot.transform, "Sign the contract");
        var fingerprint = Picture("Fingerprint", root.transform, "fingerprint", 0, -300).gameObject;

        // The step row template is built under the prefabs holder. TutorialManager gets its
        // TutorialStepRowUI as stepPrefab and the Steps node as stepContainer.
        var row = Node("StepRow", prefabs);
        var rowUI = row.AddComponent<TutorialStepRowUI>();
        Set(rowUI, "contentText", Text("Content", row.transform, ""));
        // The agree root and the CheckMark picture below share the same spot in the row, x 300.
        var agreeRoot = Node("AgreeRoot", row.transform, 300, 0);
        Set(rowUI, "agreeButton", Button("AgreeButton", agreeRoot.transform, "Agree"));
        Set(rowUI, "agreeButtonRoot", agreeRoot);
        Set(rowUI, "checkMarkRoot", Picture("CheckMark", row.transform, "check", 300, 0).gameObject);

        var manager = root.AddComponent<TutorialManager>();
        Set(manager, "gameManager", game);
        Set(manager, "steps", new List<string>
        {
            "Roll the nine dice: the first roll of a turn is free, each next one costs double.",
            "Drag the dice onto the grid, then confirm: a mask decides which cells score.",
            "Reach the target to hurt the dealer; miss it and you get hurt.",
        });
        Set(manager, "stepContainer", steps.transform);
        Set(manager, "stepPrefab", rowUI);
        Set(manager, "confirmFileRoot", confirmRoot);
        Set(manager, "confirmFileButton", confirm);
        Set(manager, "fingerprintRoot", fingerprint);
        return root;
    }

    private static GameObject BuildHud(Transform canvas, Transform prefabs, out MaskPoolUI poolUI)
    {
        var hud = Node("HUD", canvas);
        // Each bar gets its own HealthBarUI keyed by who, at x -700 and 700. HUDPanelUI below gets
        // a separate set of hp pictures and texts at x -400 and 400.
        HealthBar(hud.transform, "Player", HealthChangedEvent.Who.Player, -700);
        HealthBar(hud.transform, "Dealer", HealthChangedEvent.Who.Dealer, 700);
        // The same gold text goes to HUDPanelUI as goldText and to GoldAddPopupSpawner as
        // goldTextRect.
        var gold = Text("GoldText", hud.transform, "", -700, 400);

        var panel = hud.AddComponent<HUDPanelUI>();
        Set(panel, "playerHpFill", Picture("HudPlayerHpFill", hud.transform, "hp-fill", -400, 500));
        Set(panel, "playerHpText", Text("HudPlayerHpText", hud.transform, "", -400, 460));
        Set(panel, "dealerHpFill", Picture("HudDealerHpFill", hud.transform, "hp-fill", 400, 500));
        Set(panel, "dealerHpText", Text("HudDealerHpText", hud.transform, "", 400, 460));
        Set(panel, "turnIdText", Text("TurnText", hud.transform, "", 0, 500));
        Set(panel, "targetText", Text("TargetText", hud.transform, "", 0, 450));
        Set(panel, "goldText", gold);
        Set(panel, "resultText", Text("ResultText", hud.transform, "", 0, 400));
        Set(panel, "breakdownText", Text("HudBreakdownText", hud.transform, "", 600, 0));

        var popups = hud.AddComponent<GoldAddPopupSpawner>();
        Set(popups, "goldTextRect", gold.rectTransform);
        Set(popups, "popupPrefab", Text("GoldPopup", prefabs, ""));

        var expected = hud.AddComponent<ExpectedValidCellsUI>();
        Set(expected, "text", Text("ExpectedText", hud.transform, "", 0, 350));

        poolUI = hud.AddComponent<MaskPoolUI>();
        Set(poolUI, "content", (RectTransform)Node("PoolIcons", hud.transform, 0, 300).transform);
        // A null sprite makes Picture skip the assignment, so the icon template has no sprite.
        Set(poolUI, "iconPrefab", Picture("PoolIcon", prefabs, null));

        // ScoreBreakDownUI sits on the holder, while the panel it gets as root is a child.
        // Deactivating the panel therefore leaves the component itself enabled.
        var breakdownHolder = Node("ScoreBreakdown", hud.transform, 600, -100);
        var breakdownRoot = Node("BreakdownPanel", breakdownHolder.transform);
        var rows = Node("Rows", breakdownRoot.transform);
        var rowPrefab = Node("ScoreRow", prefabs);
        var rowUI = rowPrefab.AddComponent<ScoreTermRowUI>();
        // The row template carries its text on its own object, not on a child.
        Set(rowUI, "text", rowPrefab.AddComponent<TextMeshProUGUI>());
        var breakdown = breakdownHolder.AddComponent<ScoreBreakDownUI>();
        Set(breakdown, "root", breakdownRoot);
        Set(breakdown, "breakdownText", Text("BreakdownText", breakdownRoot.transform, ""));
        Set(breakdown, "rowContainer", rows.transform);
        Set(breakdown, "rowPrefab", rowUI);
        Set(breakdown, "scrollRect", breakdownRoot.AddComponent<ScrollRect>());

        // NextTurnButton is added to the button's own object and given that Button, plus two
        // positions 250 apart on y.
        var next = Button("NextTurnButton", hud.transform, "Next Turn");
        var nextUI = next.gameObject.AddComponent<NextTurnButton>();
        Set(nextUI, "button", next);
        Set(nextUI, "posA", new Vector2(0, -700));
        Set(nextUI, "posB", new Vector2(0, -450));
        return hud;
    }

    /// <summary>
    /// Places a bar at (x, 500) under the HUD. Its fill sits at the bar's origin and its value text
    /// 40 units below, both local to the bar.
    /// </summary>
    private static void HealthBar(Transform hud, string side, HealthChangedEvent.Who who, float x)
    {
        var bar = Node(side + "Health", hud, x, 500);
        var ui = bar.AddComponent<HealthBarUI>();
        Set(ui, "who", who);
        Set(ui, "fill", Picture(side + "HpFill", bar.transform, "hp-fill"));
        Set(ui, "valueText", Text(side + "HpText", bar.transform, "", 0, -40));
    }

    private static GameObject BuildDice(Transform scene, List<Transform> slots)
    {
        var root = Node("Dice", scene);
        for (int i = 0; i < 9; i++)
        {
            // Index i maps to column i % 3 and row i / 3. For example, slot 0 is at (-5.5, -1.5),
            // slot 4 at (-4, 0) and slot 8 at (-2.5, 1.5).
            var p = SlotPosition(i);
            slots.Add(Node($"Slot{i}", root.transform, p.x, p.y).transform);
        }
        var grid = root.AddComponent<DiceGridManager>();
        Set(grid, "slots", slots);

        var dice = new List<DiceDraggable2D>();
        var renderers = new List<SpriteRenderer>();
        for (int i = 0; i < 9; i++)
        {
            var p = SlotPosition(i);
            // Die i starts on Slot i's position.
            var die = Node($"Die{i}", root.transform, p.x, p.y);
            var sr = die.AddComponent<SpriteRenderer>();
            // A 1 by 1 box on a 1.5 spacing leaves a 0.5 gap between neighbours. A point 0.7 from
            // a die's centre hits nothing, while one 0.4 away hits that die.
            die.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
            var drag = die.AddComponent<DiceDraggable2D>();
            Set(drag, "grid", grid);
            die.AddComponent<DiceRuntimeData>();
            dice.Add(drag);
            renderers.Add(sr);
        }

        var faces = new List<DiceFaceEntry>();
        // One entry per face value 1 to 6, each with its own placeholder sprite.
        for (int v = 1; v <= 6; v++) faces.Add(new DiceFaceEntry { value = v, sprite = new Sprite($"face-{v}") });
        var manager = root.AddComponent<DiceManager>();
        // Renderers are listed in die index order, the same order as the dice list given to
        // DiceLayoutManager.
        Set(manager, "diceRenderers", renderers);
        Set(manager, "faceEntries", faces);

        var layout = root.AddComponent<DiceLayoutManager>();
        Set(layout, "dice", dice);
        Set(layout, "grid", grid);
        return root;
    }

    /// <summary>Mask pieces: a bar of three, a domino, a blank dot, and an L of three.</summary>
    public static class Pieces
    {
        /// <summary>
        /// Each tuple is (x, y, score01, mult) for one cell relative to the piece's origin; the bar
        /// covers (0,0), (1,0) and (2,0), all scoring at multiplier 1. Static readonly fields make
        /// each piece a single object, which rounds and recipes share.
        /// </summary>
        public static readonly MaskPieceDef Bar = Piece("Bar", (0, 0, 1, 1), (1, 0, 1, 1), (2, 0, 1, 1));
        /// <summary>
        /// The domino's origin cell carries multiplier 2; its second cell carries 1.
        /// </summary>
        public static readonly MaskPieceDef Domino = Piece("Domino", (0, 0, 1, 2), (1, 0, 1, 1));
        /// <summary>
        /// A single cell with score01 0, so it covers a spot without scoring it.
        /// </summary>
        public static readonly MaskPieceDef Dot = Piece("Dot", (0, 0, 0, 1));
        /// <summary>
        /// An L of three cells whose corner at (0,0) carries multiplier 3.
        /// </summary>
        public static readonly MaskPieceDef L = Piece("L", (0, 0, 1, 3), (1, 0, 1, 1), (0, 1, 1, 1));
    }

    /// <summary>
    /// The asset's name and id are the same string, and its icon and final sprite are placeholders
    /// named after it.
    /// </summary>
    private static MaskPieceDef Piece(string id, params (int x, int y, byte score01, byte mult)[] cells)
    {
        var piece = ScriptableObject.CreateInstance<MaskPieceDef>();
        piece.name = piece.id = id;
        piece.icon = new Sprite($"icon-{id}");
        piece.finalSprite = new Sprite($"mask-{id}");
        foreach (var c in cells)
            piece.cells.Add(new MaskPieceDef.Cell { local = new Vector2Int(c.x, c.y), score01 = c.score01, mult = c.mult });
        return piece;
    }

    private static MaskRecipe Recipe(string name, params (MaskPieceDef piece, int count)[] entries)
    {
        var recipe = ScriptableObject.CreateInstance<MaskRecipe>();
        recipe.name = name;
        // Each (piece, count) pair becomes one entry; the same piece may appear in several
        // recipes.
        foreach (var e in entries) recipe.entries.Add(new MaskRecipe.Entry { piece = e.piece, count = e.count });
        return recipe;
    }

    /// <summary>
    /// The pool array is copied into a new list, so each round holds its own list while sharing the
    /// piece objects.
    /// </summary>
    private static RoundData Round(string key, int target, params MaskPieceDef[] pool) =>
        new RoundData { roundKey = key, target = target, poolTypes = new List<MaskPieceDef>(pool) };

    /// <summary>
    /// The effect carries only its asset name, which EffectChoiceUI shows as the option's label and
    /// object name.
    /// </summary>
    private static SpecialEffectDef Effect(string name)
    {
        var effect = ScriptableObject.CreateInstance<SpecialEffectDef>();
        effect.name = name;
        return effect;
    }

    private static GameObject BuildEffectChoice(Transform canvas, Transform prefabs)
    {
        // EffectChoiceUI goes on the holder, not on the inactive options root. It subscribes in
        // OnEnable, so placing it on the hidden root would keep it from ever hearing the offered
        // options.
        var holder = Node("EffectChoice", canvas);
        var root = Node("EffectOptions", holder.transform);
        root.SetActive(false);
        var ui = holder.AddComponent<EffectChoiceUI>();
        Set(ui, "root", root);
        Set(ui, "optionContainer", root.transform);
        // The option template is a Button on a text node, so EffectChoiceUI's
        // GetComponentInChildren finds the label on the button's own object.
        Set(ui, "optionPrefab", Button("EffectOption", prefabs, ""));
        return holder;
    }

    private static GameObject BuildDiceControls(Transform canvas)
    {
        // The controls sit 300 below the canvas centre, with roll, confirm and reset at x -250, 0
        // and 250.
        var root = Node("DiceControls", canvas, 0, -300);
        var ui = root.AddComponent<DiceControlUI>();
        Set(ui, "rollButton", Button("RollButton", root.transform, "Roll", -250, 0));
        Set(ui, "confirmButton", Button("ConfirmButton", root.transform, "Confirm", 0, 0));
        Set(ui, "resetButton", Button("ResetButton", root.transform, "Reset", 250, 0));
        return root;
    }

    private static GameObject BuildMask(Transform scene, List<Transform> slots, MaskPoolUI poolUI, PlayerMaskPoolData pool)
    {
        var root = Node("Mask", scene);
        var view = Node("MaskView", root.transform);
        // Shown by the controller on the first lock.
        view.SetActive(false);
        var maskRoot = Node("MaskRoot", view.transform);
        var hand = Node("Hand", view.transform);
        hand.AddComponent<SpriteRenderer>().sprite = new Sprite("hand");
        // SlotPosition(4) is (-4, 0), so PoseA and PoseC sit at x -4, 12 above and 12 below the
        // grid's middle row.
        var center = SlotPosition(4);

        var gridSlots = view.AddComponent<MaskGridSlots>();
        // ToArray gives MaskGridSlots an array of the same slot transforms that BuildDice created.
        Set(gridSlots, "slots", slots.ToArray());
        var tween = view.AddComponent<MaskGridTweenController>();
        Set(tween, "root", maskRoot.transform);
        Set(tween, "hand", hand.transform);
        Set(tween, "poseA", Node("PoseA", root.transform, center.x, 12).transform);
        Set(tween, "poseB", Node("PoseB", root.transform).transform);
        Set(tween, "poseC", Node("PoseC", root.transform, center.x, -12).transform);
        Set(tween, "poseD", Node("PoseD", root.transform, 8, 8).transform);
        var gridView = view.AddComponent<MaskGridView>();
        Set(gridView, "slots", gridSlots);
        Set(gridView, "maskRoot", maskRoot.transform);
        Set(gridView, "tween", tween);

        var system = root.AddComponent<MaskSystemController>();
        Set(system, "playerMaskPool", pool);
        // Each recipe uses exactly the piece types of one round's pool: Bars matches R1, Dominoes
        // R2, Mixed R3 and Corner R4.
        Set(system, "recipes", new List<MaskRecipe>
        {
            Recipe("Bars", (Pieces.Bar, 3)),
            Recipe("Dominoes", (Pieces.Domino, 3), (Pieces.Dot, 3)),
            Recipe("Mixed", (Pieces.Bar, 1), (Pieces.Domino, 2), (Pieces.Dot, 2)),
            Recipe("Corner", (Pieces.L, 1), (Pieces.Dot, 1), (Pieces.Bar, 1), (Pieces.Domino, 1)),
        });
        Set(system, "poolUI", poolUI);
        Set(system, "maskView", gridView);
        return root;
    }

    /// <summary>
    /// Starts inactive, with the title 100 above and the two buttons 50 and 150 below the panel's
    /// origin.
    /// </summary>
    private static GameObject BuildEndPanel(Transform canvas, string name, string title)
    {
        var root = Node(name, canvas);
        root.SetActive(false);
        Text(name + "Title", root.transform, title, 0, 100);
        var panel = root.AddComponent<EndPanelUI>();
        Set(panel, "resetButton", Button("RestartButton", root.transform, "Restart", 0, -50));
        Set(panel, "backToMenuButton", Button("MenuButton", root.transform, "Back to menu", 0, -150));
        return root;
    }

    // ---------------- helpers ----------------

    private static void Set(object target, string field, object value) => EngineHost.SetField(target, field, value);

    /// <summary>
    /// Parenting with worldPositionStays false and then setting localPosition makes x, y and z
    /// relative to the parent. For example, the HP text at (0, -40) ends up 40 below its bar.
    /// </summary>
    private static GameObject Node(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    private static TextMeshProUGUI Text(string name, Transform parent, string text, float x = 0, float y = 0)
    {
        var t = Node(name, parent, x, y).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// Each call makes its own placeholder sprite, even when two pictures use the same name, such
    /// as hp-fill.
    /// </summary>
    private static Image Picture(string name, Transform parent, string sprite, float x = 0, float y = 0)
    {
        var image = Node(name, parent, x, y).AddComponent<Image>();
        if (sprite != null) image.sprite = new Sprite(sprite);
        return image;
    }

    /// <summary>
    /// The Button is added next to the label on one object, so the button's object name is the name
    /// given here.
    /// </summary>
    private static Button Button(string name, Transform parent, string label, float x = 0, float y = 0)
    {
        var button = Text(name, parent, label, x, y).gameObject.AddComponent<Button>();
        return button;
    }
}
