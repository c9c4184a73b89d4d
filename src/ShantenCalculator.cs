/*
 * Computes how far a hand is from complete (shanten, where a value below zero means complete) for
 * three forms: four groups plus a pair, seven pairs, and one of each terminal and honor. It
 * returns the lowest value along with every form that reaches it. The standard form is split by
 * suit: each suit's counts are enumerated into Pareto-optimal (sets, partials) shapes, memoised,
 * and then merged so the hand holds at most one head. Whole-hand results are memoised on the
 * packed concealed counts plus the meld count. The discard and furiten helpers change one count in
 * the hand's count array, call Calculate, and restore the count each time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace GameModel;

/// <summary>
/// Shanten calculation for the standard, seven-pairs and thirteen-orphans forms (赤 counts as 5).
/// </summary>
public static class ShantenCalculator
{
    /// <summary>
    /// Shanten given to a form that cannot apply, such as seven pairs once a meld exists. No real
    /// value reaches it (standard tops out at 8, the other two at 13), so Math.Min in Calculate
    /// never picks it.
    /// </summary>
    private const int Unreachable = 99;

    /// <summary>
    /// Record struct equality compares both words, so equal count arrays with an equal meld count
    /// hit the same cache entry.
    /// </summary>
    private readonly record struct ShantenKey(ulong Lo, ulong Hi);

    /// <summary>
    /// Whole-hand memo, keyed by MakeKey and shared across threads through ConcurrentDictionary.
    /// </summary>
    private static readonly ConcurrentDictionary<ShantenKey, ShantenResult> Cache = new();

    // Memo for per-suit decompositions, keyed by the packed suit counts;
    // capped in size.
    private static readonly ConcurrentDictionary<int, SuitShapes> SuitCache = new();

    /// <summary>
    /// NoHead holds shapes with no pair set aside as the head, and WithHead holds shapes with
    /// exactly one. Both lists are Pareto-filtered.
    /// </summary>
    private readonly record struct SuitShapes(List<(int Sets, int Partials)> NoHead, List<(int Sets, int Partials)> WithHead);

    private static ShantenKey MakeKey(int[] counts, int meldCount)
    {
        ulong lo = 0, hi = 0;
        // Uses three bits per tile: indices 0..20 fill 63 bits of Lo, and indices 21..33 fill bits
        // 0..38 of Hi.
        for (int i = 0; i < 21; i++) lo |= (ulong)(counts[i] & 7) << (i * 3);
        for (int i = 21; i < TileCode.Count; i++) hi |= (ulong)(counts[i] & 7) << ((i - 21) * 3);
        // The meld count sits above the tile bits, so identical concealed tiles with different
        // meld counts never share a key.
        hi |= (ulong)(meldCount & 7) << 39;
        return new ShantenKey(lo, hi);
    }

    public static ShantenResult Calculate(ParsedHand hand)
    {
        int meldCount = hand.MeldCount;
        var key = MakeKey(hand.ConcealedCounts, meldCount);
        if (Cache.TryGetValue(key, out ShantenResult cached))
            return cached;

        int standard = StandardShanten(hand.ConcealedCounts, meldCount);
        int chiitoi = ChiitoitsuShanten(hand.ConcealedCounts, meldCount);
        int kokushi = KokushiShanten(hand.ConcealedCounts, meldCount);

        int min = Math.Min(standard, Math.Min(chiitoi, kokushi));
        // Sets a flag for every form tied at the minimum. For example, standard 1, seven pairs 1
        // and kokushi 8 give Standard | Chiitoitsu.
        HandForm form = HandForm.None;
        if (standard == min) form |= HandForm.Standard;
        if (chiitoi == min) form |= HandForm.Chiitoitsu;
        if (kokushi == min) form |= HandForm.Kokushi;

        var result = new ShantenResult(min, form);
        // Once the cap is reached, new results are still returned but no longer stored.
        if (Cache.Count < 1_000_000)
            Cache.TryAdd(key, result);
        return result;
    }

    /// <summary>
    /// Best shanten reachable by discarding one tile from the hand.
    /// </summary>
    public static int BestDiscardShanten(ParsedHand hand)
    {
        int[] counts = hand.ConcealedCounts;
        // Stays int.MaxValue when the hand holds no concealed tiles.
        int best = int.MaxValue;
        for (int i = 0; i < TileCode.Count; i++)
        {
            if (counts[i] == 0)
                continue;
            // Removes one copy, evaluates, then puts it back before the next index, so the array
            // ends as it began.
            counts[i]--;
            int s = Calculate(hand).Shanten;
            counts[i]++;
            if (s < best)
                best = s;
        }
        return best;
    }

    /// <summary>True if any winning tile (shanten -1) is one of this player's own prior discards.</summary>
    public static bool IsFuritenWait(ParsedHand hand, IReadOnlyList<string> playerDiscards)
    {
        if (playerDiscards is null || playerDiscards.Count == 0)
            return false;
        // ToIndex folds a red five onto the plain five index and throws on malformed notation.
        HashSet<int> discards = new HashSet<int>();
        foreach (string tile in playerDiscards)
            discards.Add(TileCode.ToIndex(tile));

        int[] counts = hand.ConcealedCounts;
        for (int i = 0; i < TileCode.Count; i++)
        {
            // A fifth copy of a tile cannot be drawn, so that candidate is skipped.
            if (counts[i] >= 4)
                continue;
            counts[i]++;
            bool winning = Calculate(hand).Shanten < 0;
            counts[i]--;
            if (winning && discards.Contains(i))
                return true;
        }
        return false;
    }

    // --- Standard form ----------------------------------------------------

    public static int StandardShanten(int[] counts, int meldCount)
    {
        // Groups the concealed tiles still have to supply: 4 minus called melds, floored at 0.
        int needSets = Math.Max(0, 4 - meldCount);

        // Each suit decomposes independently; the hand's shapes are the
        // Pareto-optimal combination of the four suits' (sets, partials).
        SuitShapes total = DecomposeSuit(counts, 0, 9, true);
        total = Merge(total, DecomposeSuit(counts, 9, 9, true));
        total = Merge(total, DecomposeSuit(counts, 18, 9, true));
        total = Merge(total, DecomposeSuit(counts, 27, 7, false));

        int shanten = Unreachable;
        foreach ((int sets, int partials) in total.NoHead)
            shanten = Math.Min(shanten, ShantenFrom(sets, partials, needSets, false));
        // The WithHead list is empty when no suit holds a pair, and then only head-less shapes
        // count.
        foreach ((int sets, int partials) in total.WithHead)
            shanten = Math.Min(shanten, ShantenFrom(sets, partials, needSets, true));

        return shanten;
    }

    /// <summary>
    /// Sets beyond the need are ignored, and partials fill only the slots sets leave open. For
    /// example, needing 4 with 3 sets, 1 partial and a head gives 8-6-1-1 = 0. More sets or
    /// partials never raise the result, which is why Pareto pruning loses nothing.
    /// </summary>
    private static int ShantenFrom(int sets, int partials, int needSets, bool hasHead)
    {
        int usedSets = Math.Min(sets, needSets);
        int usedPartials = Math.Min(partials, needSets - usedSets);
        return 2 * needSets - 2 * usedSets - usedPartials - (hasHead ? 1 : 0);
    }

    /// <summary>
    /// Reference implementation: brute-force decomposition of the whole hand,
    /// once without a head and once with each possible pair taken as the head.
    /// </summary>
    public static int StandardShantenReference(int[] counts, int meldCount)
    {
        int needSets = Math.Max(0, 4 - meldCount);
        // Works on a copy, because Decompose edits counts in place.
        int[] work = (int[])counts.Clone();
        int best = Decompose(work, 0, 0, 0, needSets, false);

        // Try each pair as the head.
        for (int idx = 0; idx < TileCode.Count; idx++)
        {
            if (work[idx] >= 2)
            {
                work[idx] -= 2;
                int s = Decompose(work, 0, 0, 0, needSets, true);
                if (s < best)
                    best = s;
                work[idx] += 2;
            }
        }

        return best;
    }

    /// <summary>
    /// Generic decomposition: each hand tile is either part of a completed group
    /// (triplet or sequence), a partial group (pair / half-sequence) or
    /// surplus. Shanten = 2·needSets − 2·sets − min(partials, needSets − sets)
    /// − (hasPair ? 1 : 0).
    /// </summary>
    private static int Decompose(int[] counts, int start, int sets, int partials,
                                 int needSets, bool hasPair)
    {
        int firstUsed = start;
        while (firstUsed < TileCode.Count && counts[firstUsed] == 0)
            firstUsed++;

        // Stops once every needed slot is filled, since further groups cannot lower the result.
        if (firstUsed >= TileCode.Count || sets + partials >= needSets)
            return 2 * needSets - 2 * sets - Math.Min(partials, needSets - sets) - (hasPair ? 1 : 0);

        int best = Unreachable;
        int firstRank = TileCode.RankOf(firstUsed);
        bool numberSuit = TileCode.IsNumberSuit(firstUsed);

        if (counts[firstUsed] >= 3)
        {
            counts[firstUsed] -= 3;
            best = Math.Min(best, Decompose(counts, firstUsed, sets + 1, partials, needSets, hasPair));
            counts[firstUsed] += 3;
        }

        // Rank 7 or lower keeps the third tile of the run inside the same suit.
        if (numberSuit && firstRank <= 7 && counts[firstUsed + 1] > 0 && counts[firstUsed + 2] > 0)
        {
            counts[firstUsed]--; counts[firstUsed + 1]--; counts[firstUsed + 2]--;
            best = Math.Min(best, Decompose(counts, firstUsed, sets + 1, partials, needSets, hasPair));
            counts[firstUsed]++; counts[firstUsed + 1]++; counts[firstUsed + 2]++;
        }

        if (counts[firstUsed] >= 2)
        {
            counts[firstUsed] -= 2;
            best = Math.Min(best, Decompose(counts, firstUsed, sets, partials + 1, needSets, hasPair));
            counts[firstUsed] += 2;
        }

        if (numberSuit && firstRank <= 8 && counts[firstUsed + 1] > 0)
        {
            counts[firstUsed]--; counts[firstUsed + 1]--;
            best = Math.Min(best, Decompose(counts, firstUsed, sets, partials + 1, needSets, hasPair));
            counts[firstUsed]++; counts[firstUsed + 1]++;
        }

        if (numberSuit && firstRank <= 7 && counts[firstUsed + 2] > 0)
        {
            counts[firstUsed]--; counts[firstUsed + 2]--;
            best = Math.Min(best, Decompose(counts, firstUsed, sets, partials + 1, needSets, hasPair));
            counts[firstUsed]++; counts[firstUsed + 2]++;
        }

        // Last branch: this copy is treated as surplus, so the search also covers hands where it
        // helps nothing.
        counts[firstUsed]--;
        best = Math.Min(best, Decompose(counts, firstUsed, sets, partials, needSets, hasPair));
        counts[firstUsed]++;

        return best;
    }

    // --- Per-suit decomposition & shape merging ----------------------------

    /// <summary>
    /// Pareto-optimal (sets, partials) over all decompositions of one suit,
    /// split by whether the suit holds the hand's pair (head). Memoised on the
    /// packed suit counts, capped in size.
    /// </summary>
    private static SuitShapes DecomposeSuit(int[] hand, int baseIdx, int len, bool numberSuit)
    {
        // Man, pin and sou suits with the same counts share one entry, while the honors block gets
        // a distinct key through the suit flag.
        int key = PackSuit(hand, baseIdx, len, numberSuit);
        if (SuitCache.TryGetValue(key, out SuitShapes cached))
            return cached;

        // SuitRec edits and restores counts, so it runs on a local slice rather than the caller's
        // array.
        int[] suit = new int[len];
        for (int i = 0; i < len; i++) suit[i] = hand[baseIdx + i];

        var raw = new List<(int Sets, int Partials, bool Head)>();
        SuitRec(suit, 0, len, numberSuit, 0, 0, false, raw);

        var noHead = Pareto(raw.Where(p => !p.Head).Select(p => (p.Sets, p.Partials)));
        var withHead = Pareto(raw.Where(p => p.Head).Select(p => (p.Sets, p.Partials)));
        var result = new SuitShapes(noHead, withHead);
        if (SuitCache.Count < 200_000)
            SuitCache.TryAdd(key, result);
        return result;
    }

    /// <summary>Enumerates every decomposition of one suit into sets, partials and an optional head.</summary>
    private static void SuitRec(int[] c, int start, int len, bool numberSuit,
                                int m, int t, bool head,
                                List<(int Sets, int Partials, bool Head)> sink)
    {
        int first = start;
        while (first < len && c[first] == 0) first++;

        if (first >= len)
        {
            // Each leaf records one full decomposition. Duplicates are common here, and Pareto
            // removes them.
            sink.Add((m, t, head));
            return;
        }

        if (c[first] >= 3)
        {
            c[first] -= 3;
            SuitRec(c, first, len, numberSuit, m + 1, t, head, sink);
            c[first] += 3;
        }
        if (numberSuit && first + 2 < len && c[first + 1] > 0 && c[first + 2] > 0)
        {
            c[first]--; c[first + 1]--; c[first + 2]--;
            SuitRec(c, first, len, numberSuit, m + 1, t, head, sink);
            c[first]++; c[first + 1]++; c[first + 2]++;
        }
        // A pair becomes the head only while none is taken, so each shape has at most one head.
        if (c[first] >= 2 && !head)
        {
            c[first] -= 2;
            SuitRec(c, first, len, numberSuit, m, t, true, sink);
            c[first] += 2;
        }
        // The same pair may instead count as a partial, because WithHead and NoHead are scored
        // differently.
        if (c[first] >= 2)
        {
            c[first] -= 2;
            SuitRec(c, first, len, numberSuit, m, t + 1, head, sink);
            c[first] += 2;
        }
        if (numberSuit && first + 1 < len && c[first + 1] > 0)
        {
            c[first]--; c[first + 1]--;
            SuitRec(c, first, len, numberSuit, m, t + 1, head, sink);
            c[first]++; c[first + 1]++;
        }
        if (numberSuit && first + 2 < len && c[first + 2] > 0)
        {
            c[first]--; c[first + 2]--;
            SuitRec(c, first, len, numberSuit, m, t + 1, head, sink);
            c[first]++; c[first + 2]++;
        }

        // Base: tile unused.
        c[first]--;
        SuitRec(c, first, len, numberSuit, m, t, head, sink);
        c[first]++;
    }

    /// <summary>Combines two suits: the hand holds at most one pair overall.</summary>
    private static SuitShapes Merge(SuitShapes x, SuitShapes y)
    {
        // With two head-less halves, the combined shape also has no head.
        var noHead = Pareto(Sum(x.NoHead, y.NoHead));
        // A head may come from either side but never both, which keeps the hand to a single pair.
        var withHead = Pareto(Sum(x.WithHead, y.NoHead).Concat(Sum(x.NoHead, y.WithHead)));
        return new SuitShapes(noHead, withHead);
    }

    private static IEnumerable<(int, int)> Sum(List<(int Sets, int Partials)> a,
                                               List<(int Sets, int Partials)> b)
    {
        foreach (var p in a)
            foreach (var q in b)
                yield return (p.Sets + q.Sets, p.Partials + q.Partials);
    }

    /// <summary>Keeps only Pareto-optimal (more sets, more partials) points.</summary>
    private static List<(int Sets, int Partials)> Pareto(IEnumerable<(int Sets, int Partials)> points)
    {
        var unique = new List<(int Sets, int Partials)>();
        foreach (var p in points)
            if (!unique.Contains(p))
                unique.Add(p);

        var result = new List<(int Sets, int Partials)>();
        foreach (var p in unique)
        {
            bool dominated = false;
            foreach (var q in unique)
            {
                // Point q dominates p when it is at least as good in both counts and strictly
                // better in one.
                if (q.Sets >= p.Sets && q.Partials >= p.Partials && (q.Sets > p.Sets || q.Partials > p.Partials))
                {
                    dominated = true;
                    break;
                }
            }
            if (!dominated)
                result.Add(p);
        }
        return result;
    }

    private static int PackSuit(int[] hand, int baseIdx, int len, bool numberSuit)
    {
        int key = 0;
        int factor = 1;
        for (int i = 0; i < len; i++)
        {
            // Counts are base-5 digits, assuming 0..4 copies. For example, a suit of 1,1,1 gives
            // 1+5+25 = 31.
            key += (hand[baseIdx + i] & 7) * factor;
            factor *= 5; // counts 0..4
        }
        // The suit flag in the low bit is what separates the 7-tile honor block from number suits.
        // The example above becomes key 63.
        return key * 2 + (numberSuit ? 1 : 0);
    }

    // --- 七対子 ------------------------------------------------------------

    public static int ChiitoitsuShanten(int[] counts, int meldCount)
    {
        if (meldCount > 0) return Unreachable;
        int pairs = 0, distinct = 0;
        for (int i = 0; i < TileCode.Count; i++)
        {
            if (counts[i] >= 1) distinct++;
            if (counts[i] >= 2) pairs++;
        }
        // Each kind with two or more copies counts once, and fewer than 7 distinct kinds adds a
        // penalty. For example, 5 pairs and 3 singles give 6-5+0 = 1, and a quad plus 9 singles
        // gives 6-1+0 = 5.
        return 6 - pairs + Math.Max(0, 7 - distinct);
    }

    // --- 国士無双 ----------------------------------------------------------

    public static int KokushiShanten(int[] counts, int meldCount)
    {
        if (meldCount > 0) return Unreachable;
        int distinct = 0;
        bool hasPair = false;
        foreach (int idx in TileCode.TerminalsAndHonors)
        {
            if (counts[idx] >= 1) distinct++;
            if (counts[idx] >= 2) hasPair = true;
        }
        // For example, all 13 kinds present with no duplicate gives 0, and adding one duplicate
        // gives -1.
        return 13 - distinct - (hasPair ? 1 : 0);
    }
}
