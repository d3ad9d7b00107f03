/*
 * Picks and generates the round's mask and keeps an expected count of scoring cells up to date.
 * Recipes are filtered to those that cover exactly nine cells, use only pieces in the player's
 * current pool, and together include every pool type. The mask generator tiles a weighted pick,
 * the view displays the result, and a MaskGeneratedEvent is published. The same filter feeds a
 * weighted average of score01 cells, which is published whenever the pool changes or the dice
 * layout locks, and is set to zero on a turn reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaskSystemController : MonoBehaviour
{
    [Header("Player Data")]
    [SerializeField] private PlayerMaskPoolData playerMaskPool;

    [Header("Recipes")]
    [SerializeField] private List<MaskRecipe> recipes = new List<MaskRecipe>();

    [Header("Refs")]
    [SerializeField] private MaskPoolUI poolUI;
    [SerializeField] private MaskGridView maskView;

    [Header("Debug")]
    [SerializeField] private bool logPickedRecipe = true;
    [SerializeField] private bool logExpectedValue = true;

    [Header("Round Stats")]
    [SerializeField] private float expectedValidCells = 0f;

    private Subscription _subLock;
    private Subscription _subPoolChanged;
    private Subscription _subTurnReset;

    private System.Random _rng;
    /// <summary>
    /// score01 counts per piece asset. Entries stay until a turn reset clears them, so cell edits
    /// made in between are not picked up.
    /// </summary>
    private readonly Dictionary<MaskPieceDef, int> _validCellCache = new Dictionary<MaskPieceDef, int>();

    public float ExpectedValidCells => expectedValidCells;

    private void Awake()
    {
        _rng = new System.Random();
    }

    private void OnEnable()
    {
        _subLock = EventBus.Subscribe<DiceLayoutLockChangedEvent>(OnLockChanged);
        _subPoolChanged = EventBus.Subscribe<PlayerMaskPoolChangedEvent>(OnPoolChanged);
        _subTurnReset = EventBus.Subscribe<TurnResetEvent>(_ => OnTurnReset());
    }

    private void OnDisable()
    {
        _subLock.Dispose();
        _subPoolChanged.Dispose();
        _subTurnReset.Dispose();
    }

    private void Start()
    {
        RefreshPoolUI();
        // The view starts hidden and is only activated when the dice layout locks.
        SetMaskViewVisible(false);
        RecalculateExpectedValidCells();
        PublishExpectedValidCells();
    }
    
    private void OnPoolChanged(PlayerMaskPoolChangedEvent e)
    {
        RefreshPoolUI();
        RecalculateExpectedValidCells();
        PublishExpectedValidCells();
    }

    private void OnLockChanged(DiceLayoutLockChangedEvent e)
    {
        // Unlock events are ignored; only a lock generates a new mask.
        if (!e.Locked)
        {
            return;
        }

        RefreshPoolUI();
        // Activating the view makes it visible and also turns on its TurnResetEvent subscription,
        // so it can play the exit on the next reset.
        SetMaskViewVisible(true);
        GenerateAndShowMaskFromRoundTypes();
        RecalculateExpectedValidCells();
        PublishExpectedValidCells();
    }

    private void RefreshPoolUI()
    {
        if (poolUI == null || playerMaskPool == null)
        {
            return;
        }

        poolUI.SetPool(playerMaskPool.Types);
    }

    private void GenerateAndShowMaskFromRoundTypes()
    {
        if (maskView == null || playerMaskPool == null || recipes == null || recipes.Count == 0)
        {
            Debug.LogWarning("[MaskSystem] missing refs or recipes");
            return;
        }

        var gen = new MaskGenerator();

        var pool = playerMaskPool.Types;
        if (pool == null || pool.Count == 0)
        {
            Debug.LogWarning("[MaskSystem] roundTypes empty (RoundManager didn't set pool?)");
            return;
        }

        List<MaskRecipe> feasibleRecipes = new List<MaskRecipe>();
        for (int i = 0; i < recipes.Count; i++)
        {
            MaskRecipe recipe = recipes[i];
            if (recipe == null)
            {
                continue;
            }

            // Nine matches the 3x3 grid the view lays pieces on; any other total cannot fill it
            // exactly.
            if (recipe.TotalArea() != 9)
            {
                continue;
            }

            // Together with CoversAllTypes, this keeps only recipes whose distinct pieces are
            // exactly the pool types: no piece from outside the pool and no pool type left out.
            if (!IsRecipeAllowedByRoundTypes(recipe, pool))
            {
                continue;
            }

            var expanded = ExpandRecipe(recipe);
            if (!CoversAllTypes(expanded, pool))
            {
                continue;
            }

            feasibleRecipes.Add(recipe);
        }

        if (feasibleRecipes.Count == 0)
        {
            Debug.LogWarning("[MaskSystem] No valid recipe for this round pool (check: recipe pieces in pool, total area=9, and covers all types)");
            return;
        }

        // 按权重挑一个 recipe
        var picked = PickWeighted(feasibleRecipes, _rng);

        // 展开成 pieces 列表
        var pieces = ExpandRecipe(picked);
        Shuffle(pieces, _rng);

        // 尝试铺满
        if (!gen.TryTilePieces(pieces, _rng, out var result))
        {
            Debug.LogWarning("[MaskSystem] Tiling failed. Recipe might be unsat under translation-only constraints.");
            return;
        }

        if (logPickedRecipe)
        {
            Debug.Log($"[MaskSystem] Picked recipe: {picked.name}");
        }

        maskView.Apply(result);

        EventBus.Publish(new MaskGeneratedEvent(result));
    }

    private void RecalculateExpectedValidCells()
    {
        expectedValidCells = 0f;
        if (playerMaskPool == null || recipes == null || recipes.Count == 0)
        {
            return;
        }

        var pool = playerMaskPool.Types;
        if (pool == null || pool.Count == 0)
        {
            return;
        }

        // 统计当前轮“可用且可铺满”的配方权重总和（用于归一化期望计算）
        int totalWeight = 0;
        List<MaskRecipe> feasibleRecipes = new List<MaskRecipe>();

        for (int i = 0; i < recipes.Count; i++)
        {
            MaskRecipe recipe = recipes[i];
            if (recipe == null)
            {
                continue;
            }

            if (recipe.TotalArea() != 9)
            {
                continue;
            }

            if (!IsRecipeAllowedByRoundTypes(recipe, pool))
            {
                continue;
            }

            var expanded = ExpandRecipe(recipe);
            if (!CoversAllTypes(expanded, pool))
            {
                continue;
            }

            feasibleRecipes.Add(recipe);
            // Weights below 1 count as 1 here and in PickWeighted, so the probabilities match the
            // real pick.
            totalWeight += Mathf.Max(1, recipe.weight);
        }

        if (feasibleRecipes.Count == 0 || totalWeight <= 0)
        {
            return;
        }

        // 期望 = SUM( p(recipe) * 该配方内 valid(score01==1) 格子总数 )
        for (int i = 0; i < feasibleRecipes.Count; i++)
        {
            MaskRecipe recipe = feasibleRecipes[i];
            // Example: two recipes weighted 2 and 1, with 5 and 3 scoring cells, give 5·2/3 +
            // 3·1/3 ≈ 4.33.
            float p = (float)Mathf.Max(1, recipe.weight) / totalWeight;
            int recipeValidCells = ComputeRecipeValidCells(recipe);
            expectedValidCells += recipeValidCells * p;
        }

        if (logExpectedValue)
        {
            Debug.Log($"[MaskSystem] ExpectedValidCells(score01==1) = {expectedValidCells:F2}");
        }
    }

    private void PublishExpectedValidCells()
    {
        EventBus.Publish(new ExpectedValidCellsChangedEvent(expectedValidCells));
    }

    // 对外可调用：强制立刻重算并广播期望格子数
    public void ForceRecalculateAndPublish()
    {
        RecalculateExpectedValidCells();
        PublishExpectedValidCells();
    }

    /// <summary>
    /// Sums scoring cells per piece times copies. Entries with no piece or a count of 0 or less add
    /// nothing.
    /// </summary>
    private int ComputeRecipeValidCells(MaskRecipe recipe)
    {
        int sum = 0;

        for (int i = 0; i < recipe.entries.Count; i++)
        {
            MaskRecipe.Entry entry = recipe.entries[i];
            if (entry.piece == null || entry.count <= 0)
            {
                continue;
            }

            int validPerPiece = CountValidCells(entry.piece);
            sum += validPerPiece * entry.count;
        }

        return sum;
    }

    private int CountValidCells(MaskPieceDef piece)
    {
        if (piece == null)
        {
            return 0;
        }

        if (_validCellCache.TryGetValue(piece, out int cached))
        {
            return cached;
        }

        int count = 0;
        var cells = piece.cells;
        if (cells != null)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                // Only the value 1 counts; other non-zero bytes do not.
                if (cells[i].score01 == 1)
                {
                    count++;
                }
            }
        }

        _validCellCache[piece] = count;
        return count;
    }

    /// <summary>
    /// An entry with a null piece rejects the whole recipe. Pieces are compared by reference, so a
    /// separate asset that looks the same does not match.
    /// </summary>
    private static bool IsRecipeAllowedByRoundTypes(MaskRecipe recipe, IReadOnlyList<MaskPieceDef> roundTypes)
    {
        for (int i = 0; i < recipe.entries.Count; i++)
        {
            MaskRecipe.Entry entry = recipe.entries[i];
            if (entry.piece == null)
            {
                return false;
            }

            // recipe 里的每种 piece 必须在本轮 roundTypes 中（同一 Asset 引用）
            if (!ContainsRef(roundTypes, entry.piece))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Null pool slots are skipped; every other pool type must appear at least once among the
    /// expanded pieces.
    /// </summary>
    private static bool CoversAllTypes(List<MaskPieceDef> expandedPieces, IReadOnlyList<MaskPieceDef> roundTypes)
    {
        for (int i = 0; i < roundTypes.Count; i++)
        {
            MaskPieceDef required = roundTypes[i];
            if (required == null)
            {
                continue;
            }

            bool found = false;
            for (int j = 0; j < expandedPieces.Count; j++)
            {
                if (expandedPieces[j] == required)
                {
                    found = true;
                    break;
                }
            }

            // 只要有一种 roundType 没被 recipe 覆盖，就不是“本轮可用配方”
            if (!found)
            {
                return false;
            }
        }

        return true;
    }

    private static bool ContainsRef(IReadOnlyList<MaskPieceDef> list, MaskPieceDef target)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == target)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// One list entry per copy; for example, piece X with count 2 and Y with count 1 give X, X, Y.
    /// </summary>
    private static List<MaskPieceDef> ExpandRecipe(MaskRecipe recipe)
    {
        var list = new List<MaskPieceDef>(16);
        for (int i = 0; i < recipe.entries.Count; i++)
        {
            MaskRecipe.Entry entry = recipe.entries[i];
            if (entry.piece == null || entry.count <= 0)
            {
                continue;
            }

            for (int c = 0; c < entry.count; c++)
            {
                list.Add(entry.piece);
            }
        }

        return list;
    }

    /// <summary>
    /// Needs a non-empty list. Example: weights 3 and 1 give a total of 4, so rolls 0–2 return the
    /// first recipe and a roll of 3 returns the second.
    /// </summary>
    private static MaskRecipe PickWeighted(List<MaskRecipe> list, System.Random rng)
    {
        int total = 0;
        for (int i = 0; i < list.Count; i++)
        {
            total += Mathf.Max(1, list[i].weight);
        }

        int roll = rng.Next(0, total);
        int acc = 0;

        for (int i = 0; i < list.Count; i++)
        {
            acc += Mathf.Max(1, list[i].weight);
            if (roll < acc)
            {
                return list[i];
            }
        }

        return list[0];
    }

    /// <summary>
    /// In-place Fisher–Yates shuffle: each position, from the end down, swaps with a random index
    /// at or below it.
    /// </summary>
    private static void Shuffle<T>(IList<T> arr, System.Random rng)
    {
        for (int i = arr.Count - 1; i > 0; i--)
        {
            int j = rng.Next(0, i + 1);
            (arr[i], arr[j]) = (arr[j], arr[i]);
        }
    }
    
    /// <summary>
    /// The cache is cleared so piece scores are counted again on the next recalculation. Zero is
    /// published right away, and a new value follows only after the next pool change or lock.
    /// </summary>
    private void OnTurnReset()
    {
        expectedValidCells = 0f;
        _validCellCache.Clear();
        PublishExpectedValidCells();
    }
    
    private void SetMaskViewVisible(bool visible)
    {
        if (maskView != null)
        {
            maskView.gameObject.SetActive(visible);
        }
    }
}
