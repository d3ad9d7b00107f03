/*
 * Builds a random 3x3 mask by covering the grid exactly with pieces. TryGenerateFromRecipes picks
 * a recipe by weight, expands it into a piece list, then repeatedly shuffles that list and runs a
 * backtracking search that tries each piece at its possible offsets in random order; TryTilePieces
 * runs the same search on a given list. Occupied cells are tracked as a 9-bit mask with bit y*3+x.
 * As pieces are placed, their cell score and multiplier are written into the result and restored
 * on backtrack, so on success the placements and per-cell values match the final tiling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaskGenerator
{
    private const int W = 3;
    private const int H = 3;

    /// <summary>
    /// Returns false for no recipes, no pickable recipe, a recipe area other than 9, or when every
    /// attempt fails; only a true return gives a usable result.
    /// </summary>
    public bool TryGenerateFromRecipes(IReadOnlyList<MaskRecipe> recipes, System.Random rng, out MaskTypes.Result result, int maxTriesPerRecipe = 50)
    {
        result = null;
        if (recipes == null || recipes.Count == 0) return false;

        var recipe = PickWeighted(recipes, rng);
        if (recipe == null) return false;

        // 先验证 recipe 面积必须 == 9
        int area = recipe.TotalArea();
        if (area != 9)
            return false;

        var pieces = ExpandPieces(recipe, rng);

        // Each attempt reshuffles the piece order, giving the search a different starting point; a
        // maxTriesPerRecipe of zero or less makes no attempt.
        for (int attempt = 0; attempt < maxTriesPerRecipe; attempt++)
        {
            Shuffle(pieces, rng);
            if (TryTile(pieces, rng, out result))
                return true;
        }

        return false;
    }

    private bool TryTile(List<MaskPieceDef> pieces, System.Random rng, out MaskTypes.Result result)
    {
        // Every attempt gets a fresh result in which all cells start with score 0 and multiplier
        // 1.
        result = new MaskTypes.Result();
        int occ = 0;

        for (int i = 0; i < 9; i++)
        {
            result.score01[i] = 0;
            result.mult[i] = 1;
        }

        return PlacePieceRecursive(0, pieces, rng, ref occ, result);
    }

    private bool PlacePieceRecursive(int index, List<MaskPieceDef> pieces, System.Random rng, ref int occ, MaskTypes.Result result)
    {
        if (index >= pieces.Count)
        {
            // Once every piece is placed, success requires all nine bits set, meaning the grid is
            // covered exactly.
            return occ == 0b111111111;
        }

        var p = pieces[index];
        var offsets = EnumerateAllOffsets(p);
        Shuffle(offsets, rng);

        foreach (var off in offsets)
        {
            if (!CanPlace(p, off, occ, out int placeMask))
                continue;

            int prev = occ;
            occ |= placeMask;

            var backups = ApplyPieceAttributes(p, off, result);
            result.placements.Add(new MaskTypes.Placement { piece = p, offset = off });

            // Depth-first: the first complete tiling is kept. Otherwise the placement, cell values
            // and occupancy are undone before the next offset is tried.
            if (PlacePieceRecursive(index + 1, pieces, rng, ref occ, result))
                return true;

            // rollback
            result.placements.RemoveAt(result.placements.Count - 1);
            RestoreAttributes(backups, result);
            occ = prev;
        }

        return false;
    }

    // 关键：枚举“所有可能的 (dx,dy)”，不要求 bounds 必须左下角对齐
    private List<Vector2Int> EnumerateAllOffsets(MaskPieceDef piece)
    {
        // Offsets keep the piece's bounding box inside the grid; e.g. cells spanning x 1..2 at y 0
        // give dx from -1 to 0 and dy from 0 to 2, six offsets.
        int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
        foreach (var cell in piece.cells)
        {
            minX = Mathf.Min(minX, cell.local.x);
            minY = Mathf.Min(minY, cell.local.y);
            maxX = Mathf.Max(maxX, cell.local.x);
            maxY = Mathf.Max(maxY, cell.local.y);
        }

        // dx in [-minX, (2 - maxX)], dy in [-minY, (2 - maxY)]
        int dxMin = -minX;
        int dxMax = (W - 1) - maxX;
        int dyMin = -minY;
        int dyMax = (H - 1) - maxY;

        var offs = new List<Vector2Int>();
        for (int dy = dyMin; dy <= dyMax; dy++)
            for (int dx = dxMin; dx <= dxMax; dx++)
                offs.Add(new Vector2Int(dx, dy));

        return offs;
    }

    /// <summary>
    /// Builds the piece's bit mask at this offset, failing at the first cell that is off the grid
    /// or already occupied; e.g. cell (2,1) maps to bit 5.
    /// </summary>
    private bool CanPlace(MaskPieceDef piece, Vector2Int off, int occ, out int placeMask)
    {
        placeMask = 0;

        foreach (var cell in piece.cells)
        {
            int x = cell.local.x + off.x;
            int y = cell.local.y + off.y;

            if (x < 0 || x >= W || y < 0 || y >= H) return false;

            int bit = y * W + x;
            int m = 1 << bit;

            if ((occ & m) != 0) return false;

            placeMask |= m;
        }

        return true;
    }

    /// <summary>
    /// One cell's earlier values, enough to undo a placement.
    /// </summary>
    private struct AttrBackup
    {
        public int idx;
        public byte oldScore;
        public byte oldMult;
    }

    private List<AttrBackup> ApplyPieceAttributes(MaskPieceDef piece, Vector2Int off, MaskTypes.Result result)
    {
        var backups = new List<AttrBackup>(piece.Area);

        foreach (var c in piece.cells)
        {
            int x = c.local.x + off.x;
            int y = c.local.y + off.y;
            int idx = y * W + x;

            backups.Add(new AttrBackup
            {
                idx = idx,
                oldScore = result.score01[idx],
                oldMult = result.mult[idx]
            });

            // Any nonzero score becomes 1, and multipliers below 1 are raised to 1.
            result.score01[idx] = (byte)((c.score01 == 0) ? 0 : 1);
            result.mult[idx] = (byte)Mathf.Max(1, c.mult);
        }

        return backups;
    }

    private void RestoreAttributes(List<AttrBackup> backups, MaskTypes.Result result)
    {
        for (int i = 0; i < backups.Count; i++)
        {
            var b = backups[i];
            result.score01[b.idx] = b.oldScore;
            result.mult[b.idx] = b.oldMult;
        }
    }

    /// <summary>
    /// Weights below 1 count as 1, so every non-null recipe can be picked; e.g. weights 3, 0, 2 sum
    /// to 6, and rolls 0-2, 3 and 4-5 pick them in turn. An all-null list yields null.
    /// </summary>
    private static MaskRecipe PickWeighted(IReadOnlyList<MaskRecipe> recipes, System.Random rng)
    {
        int sum = 0;
        foreach (var r in recipes)
            if (r != null) sum += Mathf.Max(1, r.weight);

        if (sum <= 0) return null;

        int roll = rng.Next(0, sum);
        int cur = 0;
        foreach (var r in recipes)
        {
            if (r == null) continue;
            cur += Mathf.Max(1, r.weight);
            if (roll < cur) return r;
        }
        return recipes[0];
    }

    /// <summary>
    /// Repeats each entry's piece count times; null pieces and non-positive counts add nothing.
    /// </summary>
    private static List<MaskPieceDef> ExpandPieces(MaskRecipe recipe, System.Random rng)
    {
        var list = new List<MaskPieceDef>();
        foreach (var e in recipe.entries)
        {
            if (e.piece == null) continue;
            for (int i = 0; i < e.count; i++) list.Add(e.piece);
        }

        return list;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place.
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
    /// Runs the same search once, without retries. Null entries are skipped in both the area sum
    /// and the search, and the search works on a filtered copy, so the caller's list is not
    /// reordered.
    /// </summary>
    public bool TryTilePieces(List<MaskPieceDef> pieces, System.Random rng, out MaskTypes.Result result)
    {
        result = null;

        if (pieces == null || pieces.Count == 0)
            return false;

        // 网格为 3x3，所以总面积必须是 9
        int total = 0;
        foreach (var p in pieces)
            total += (p != null) ? p.Area : 0;

        if (total != 9)
            return false;

        // 复用 tiling 核心（会写 placements + 放属性 + 回溯）; null entries are skipped, as in the sum
        return TryTile(pieces.FindAll(p => p != null), rng, out result);
    }
}
