/*
 * Exercises standalone public calls on small scenes built with Play.Load instead of the full game:
 * the UIManager widget stack and registry lookups, the TMP dropdown sample's output text,
 * MaskGenerator's tiling of the 3x3 grid, MaskPieceDef validation, and MaskSystemController's
 * weighted expected count of valid cells. Prefabs and recipes are assembled in code, and private
 * fields are filled through Play.Set before the scene loads, so each test decides exactly what the
 * component sees.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The jobs that are public calls: the widget stack, the dropdown sample and the mask tools.</summary>
public class ToolTests
{
    /// <summary>
    /// Makes a registry prefab: a UIWidget plus the CanvasGroup that Interactable reads, parented
    /// under a holder the caller keeps inactive so the prefab itself stays dormant.
    /// </summary>
    private static UIWidget Widget(Transform holder, string id, bool overlay = false, bool persistent = false)
    {
        var go = new GameObject(id);
        go.transform.SetParent(holder, false);
        go.AddComponent<CanvasGroup>();
        var w = go.AddComponent<UIWidget>();
        w.Id = id;
        w.IsOverlay = overlay;
        w.IsPersistent = persistent;
        return w;
    }

    private static bool Interactable(UIWidget w) => w.GetComponent<CanvasGroup>().interactable;

    [Fact]
    public void WidgetStackOpensByIdLocksLowerWidgetsUnlessOverlayAndKeepsPersistentOnes()
    {
        UIManager ui = null;
        Play.Load(root =>
        {
            var holder = new GameObject("Prefabs");
            holder.transform.SetParent(root.transform, false);
            holder.SetActive(false);
            var go = new GameObject("UIManager");
            go.transform.SetParent(root.transform, false);
            ui = go.AddComponent<UIManager>();
            Play.Set(ui, "registry", new List<UIManager.Entry>
            {
                new UIManager.Entry { Category = "Menu", Id = "Menu", Prefab = Widget(holder.transform, "Menu") },
                new UIManager.Entry { Category = "Menu", Id = "Popup", Prefab = Widget(holder.transform, "Popup") },
                new UIManager.Entry { Category = "Overlay", Id = "Toast", Prefab = Widget(holder.transform, "Toast", overlay: true) },
                new UIManager.Entry { Category = "HUD", Id = "Hud", Prefab = Widget(holder.transform, "Hud", persistent: true) },
            });
        });

        var menu = ui.OpenWidget<UIWidget>("Menu");
        var popup = ui.OpenWidget<UIWidget>("Popup");
        var toast = ui.OpenWidget<UIWidget>("Toast");
        // After a frame only the top window takes input: the menu beneath is locked, and the
        // overlay toast on top takes none of its own.
        EngineHost.Step();
        Assert.Equal((false, true, false), (Interactable(menu), Interactable(popup), Interactable(toast)));
        // An id absent from the registry yields null.
        Assert.Null(ui.OpenWidget<UIWidget>("Missing"));

        ui.CloseTop();
        ui.CloseTop();
        // After the frame the two closed widgets compare equal to null, as Unity reports destroyed
        // objects, and the menu is on top and interactable again.
        EngineHost.Step();
        Assert.True(toast == null && popup == null);
        Assert.True(Interactable(menu));
        Assert.Same(menu, ui.Peek());

        // A window opened over an overlay locks the window beneath too; closing it gives input back
        // to that window, never to an overlay that takes none.
        var toast2 = ui.OpenWidget<UIWidget>("Toast");
        var popup2 = ui.OpenWidget<UIWidget>("Popup");
        Assert.Equal((false, false), (Interactable(menu), Interactable(toast2)));
        ui.CloseWidget(popup2);
        Assert.Equal((true, false), (Interactable(menu), Interactable(toast2)));
        ui.CloseTop();
        EngineHost.Step();

        // A persistent widget survives both CloseTop and CloseWidget and stays on top of the
        // stack.
        var hud = ui.OpenWidget<UIWidget>("Hud");
        ui.CloseTop();
        ui.CloseWidget(hud);
        EngineHost.Step();
        Assert.Same(hud, ui.Peek());
        var second = ui.OpenWidget<UIWidget>("Popup");
        EngineHost.Step();
        // A window opened over the persistent HUD leaves it interactable, unlike the menu earlier.
        Assert.True(Interactable(hud));
        ui.CloseWidget(second);
        EngineHost.Step();
        Assert.True(second == null);

        // GetOrOpen gives an instance other than the menu opened through OpenWidget, and a second
        // call returns that same instance instead of opening another.
        var single = ui.GetOrOpen("Menu");
        Assert.NotSame(menu, single);
        Assert.Same(single, ui.GetOrOpen("Menu"));
        // Only registry entries of the matching category are returned.
        Assert.Equal(new[] { "Toast" }, ui.GetEntriesByCategory("Overlay").Select(e => e.Id));
    }

    [Fact]
    public void DropdownSampleShowsTheSelectedValuesOrTheError()
    {
        DropdownSample sample = null;
        TMP_Dropdown plain = null, withPlaceholder = null;
        TextMeshProUGUI text = null;
        Play.Load(root =>
        {
            sample = root.AddComponent<DropdownSample>();
            Play.Set(sample, "text", text = root.AddComponent<TextMeshProUGUI>());
            Play.Set(sample, "dropdownWithoutPlaceholder", plain = root.AddComponent<TMP_Dropdown>());
            Play.Set(sample, "dropdownWithPlaceholder", withPlaceholder = root.AddComponent<TMP_Dropdown>());
        });
        plain.value = 2;
        withPlaceholder.value = 1;
        sample.OnButtonClick();
        // The text puts the two selected indices, joined by a dash, under a header line.
        Assert.Equal("Selected values:\n2 - 1", text.text);
        // A placeholder dropdown at -1 counts as no selection and shows the error instead.
        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }

    /// <summary>
    /// Builds a weighted recipe of piece-and-count entries; the same piece def can appear in
    /// several recipes.
    /// </summary>
    private static MaskRecipe Recipe(int weight, params (MaskPieceDef piece, int count)[] entries)
    {
        var recipe = ScriptableObject.CreateInstance<MaskRecipe>();
        recipe.weight = weight;
        foreach (var e in entries) recipe.entries.Add(new MaskRecipe.Entry { piece = e.piece, count = e.count });
        return recipe;
    }

    [Fact]
    public void MaskGeneratorTilesTheWholeGridAndRefusesAnAreaOtherThanNine()
    {
        // From the areas stated in the last test, a bar covers 3 cells, a domino 2, a dot 1 and so
        // the L 3; this recipe fills all 9 while short8 reaches only 3 + 3 + 2 = 8.
        var recipe = Recipe(1, (GameScene.Pieces.L, 1), (GameScene.Pieces.Dot, 1), (GameScene.Pieces.Bar, 1), (GameScene.Pieces.Domino, 1));
        var short8 = Recipe(5, (GameScene.Pieces.Bar, 2), (GameScene.Pieces.Domino, 1));
        var gen = new MaskGenerator();
        for (int seed = 0; seed < 20; seed++)
        {
            Assert.True(gen.TryGenerateFromRecipes(new[] { recipe }, new System.Random(seed), out var result));
            // For each of twenty seeds, the indices x + 3y of every placed piece cell, sorted,
            // must equal 0..8, so pieces neither overlap nor leave a gap.
            var cells = result.placements.SelectMany(p => p.piece.cells.Select(c => (c.local.x + p.offset.x) + 3 * (c.local.y + p.offset.y))).ToList();
            Assert.Equal(Enumerable.Range(0, 9), cells.OrderBy(i => i));
            foreach (var p in result.placements)
                foreach (var c in p.piece.cells)
                {
                    int i = (c.local.x + p.offset.x) + 3 * (c.local.y + p.offset.y);
                    // Each grid cell in the result carries the score flag and multiplier of the
                    // piece cell placed on it.
                    Assert.Equal((c.score01, c.mult), (result.score01[i], result.mult[i]));
                }
        }
        // An area of 8 cannot tile the grid, so generation reports false and leaves the result
        // null.
        Assert.False(gen.TryGenerateFromRecipes(new[] { short8 }, new System.Random(1), out var none));
        Assert.Null(none);
        Assert.False(gen.TryTilePieces(new List<MaskPieceDef> { GameScene.Pieces.Bar, GameScene.Pieces.Bar, GameScene.Pieces.Domino }, new System.Random(1), out _));
        // A null in the piece list does not stop three bars from tiling the 9 cells.
        Assert.True(gen.TryTilePieces(new List<MaskPieceDef> { GameScene.Pieces.Bar, null, GameScene.Pieces.Bar, GameScene.Pieces.Bar }, new System.Random(1), out _));
    }

    [Fact]
    public void MaskPieceValidateLogsDuplicatedCells()
    {
        var errors = new List<string>();
        // Only error-level messages are kept; the handler is removed right after Validate so it
        // collects nothing from other tests.
        Application.LogCallback log = (m, s, t) => { if (t == LogType.Error) errors.Add(m); };
        Application.logMessageReceived += log;
        var piece = ScriptableObject.CreateInstance<MaskPieceDef>();
        piece.name = "Twice";
        piece.cells.Add(new MaskPieceDef.Cell { local = new Vector2Int(1, 0) });
        piece.cells.Add(new MaskPieceDef.Cell { local = new Vector2Int(0, 1) });
        piece.cells.Add(new MaskPieceDef.Cell { local = new Vector2Int(1, 0) });
        piece.Validate();
        Application.logMessageReceived -= log;
        // One repeated position gives exactly one error, naming the piece and the cell.
        Assert.Equal(new[] { "Twice: duplicated cell (1, 0)" }, errors);
    }

    [Fact]
    public void ExpectedValidCellsWeighsOnlyTheRecipesThatFitThePool()
    {
        MaskSystemController system = null;
        var pool = ScriptableObject.CreateInstance<PlayerMaskPoolData>();
        Play.Load(root =>
        {
            system = root.AddComponent<MaskSystemController>();
            Play.Set(system, "playerMaskPool", pool);
            Play.Set(system, "recipes", new List<MaskRecipe>
            {
                Recipe(3, (GameScene.Pieces.Bar, 1), (GameScene.Pieces.Domino, 2), (GameScene.Pieces.Dot, 2)), // 7 valid cells
                Recipe(1, (GameScene.Pieces.Bar, 1), (GameScene.Pieces.Domino, 1), (GameScene.Pieces.Dot, 4)), // 5 valid cells
                Recipe(9, (GameScene.Pieces.Bar, 1), (GameScene.Pieces.Domino, 1), (GameScene.Pieces.Dot, 3)), // area 8
                Recipe(9, (GameScene.Pieces.Bar, 3)),                                                          // not every pool type
                Recipe(9, (GameScene.Pieces.L, 1), (GameScene.Pieces.Bar, 1), (GameScene.Pieces.Domino, 1), (GameScene.Pieces.Dot, 1)), // L not in pool
            });
        });
        // With bar, domino and dot in the pool, the last three recipes are left out, so their
        // weight of 9 adds nothing, and the weights 3 and 1 normalise to 0.75 and 0.25.
        pool.SetTypes(new[] { GameScene.Pieces.Bar, GameScene.Pieces.Domino, GameScene.Pieces.Dot });
        var published = Play.Record<ExpectedValidCellsChangedEvent>();
        system.ForceRecalculateAndPublish();
        // 0.75 x 7 + 0.25 x 5 = 5.25 + 1.25 = 6.5, compared to four decimal places; the forced
        // recalculation raises exactly one change event.
        Assert.Equal(0.75f * 7 + 0.25f * 5, Assert.Single(published).ExpectedValidCells, 4);
    }
}
