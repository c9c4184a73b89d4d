namespace GameModel;

/// <summary>
/// Conservative yaku/value estimator for a hand. Yaku that depend on how the
/// hand is split into sets (sanshoku/ittsuu/iipeiko) are only read loosely
/// from tile counts and are left out of the reliable-only pass.
/// </summary>
public sealed class HandValueEstimator
{
    public const double ClosedRiichiPotential = 1.5;   // expected riichi+menzen add at tenpai

    public HandValueEstimate Estimate(ParsedHand hand, GameContext ctx)
    {
        int[] all = MergedCounts(hand);
        int dora = CountDora(hand, all, ctx);
        var actual = DetectYaku(all, hand, ctx, reliableOnly: false);

        double hanActual = dora;
        foreach (var y in actual) hanActual += HanValue(y, hand.IsClosed);
        // For a closed hand the actual estimate adds an expected 1.5 han from riichi and menzen.
        // Han is therefore fractional, and the point tables compare with "<" against whole
        // numbers. For example, 1 dora plus tanyao plus 1.5 gives 3.5, which scores 3900 for a
        // non-dealer.
        if (hand.IsClosed) hanActual += ClosedRiichiPotential;

        // Upside: dora + reliable yaku + riichi for a closed hand.
        double hanUpside = dora;
        foreach (var y in DetectYaku(all, hand, ctx, reliableOnly: true))
            hanUpside += HanValue(y, hand.IsClosed);
        // The upside counts riichi as exactly 1 han and uses only reliable yaku. It can therefore
        // fall below the actual figure, which uses the 1.5 potential and includes the loose yaku.
        if (hand.IsClosed) hanUpside += 1;                // riichi

        // This starts as true and is checked only at tenpai, so a hand that is further away is
        // never reported as yakuless.
        bool hasYakuAtTenpai = true;
        var before = ShantenCalculator.Calculate(hand);
        if (before.Shanten == 0)
            hasYakuAtTenpai = HasYakuAtTenpai(hand, ctx);

        // A null context scores as a non-dealer.
        int rough = ctx?.IsDealer == true
            ? DealerPoints(hanActual) : NonDealerPoints(hanActual);

        string summary = BuildSummary(dora, actual, hand.IsClosed, hasYakuAtTenpai, before.Shanten);
        return new HandValueEstimate(dora, hanActual, hanUpside, rough, hasYakuAtTenpai, actual, summary);
    }

    // Rough scoring table by han (mangan+ collapsed).
    public static int NonDealerPoints(double han) => han switch
    {
        < 1 => 0,   // no yaku
        < 2 => 1000,
        < 3 => 2000,
        < 4 => 3900,
        < 5 => 7700,
        < 6 => 8000,      // mangan
        < 8 => 12000,     // haneman
        < 11 => 16000,    // baiman
        < 13 => 24000,    // sanbaiman
        _ => 32000,       // yakuman
    };

    /// <summary>
    /// The dealer table is the non-dealer table scaled by 1.5 from mangan upward. Below mangan it
    /// holds the dealer's own rough values, for example 2 han gives 2900 against 2000.
    /// </summary>
    public static int DealerPoints(double han) => han switch
    {
        < 1 => 0,
        < 2 => 1500,
        < 3 => 2900,
        < 4 => 5800,
        < 5 => 11600,
        < 6 => 12000,
        < 8 => 18000,
        < 11 => 24000,
        < 13 => 36000,
        _ => 48000,
    };

    public static int DoraFromIndicator(int indicatorIndex)
    {
        // Number suits wrap 9 -> 1, winds North -> East, dragons Red -> White.
        if (TileCode.IsNumberSuit(indicatorIndex))
            return TileCode.RankOf(indicatorIndex) == 9 ? indicatorIndex - 8 : indicatorIndex + 1;
        if (indicatorIndex <= 30) return indicatorIndex == 30 ? 27 : indicatorIndex + 1;
        return indicatorIndex == 33 ? 31 : indicatorIndex + 1;
    }

    private static int CountDora(ParsedHand hand, int[] all, GameContext ctx)
    {
        // Red fives count as one dora each on top of the indicator count. Each indicator adds
        // every copy of its dora tile, melds included, because the merged counts are used.
        int count = hand.AkaCount;
        if (ctx?.DoraIndicators != null)
        {
            foreach (var ind in ctx.DoraIndicators)
            {
                int idx = TileCode.ToIndex(ind);
                int dora = DoraFromIndicator(idx);
                // Duplicate indicators are each counted, so one tile matching two indicators
                // scores twice.
                count += all[dora];
            }
        }
        return count;
    }

    private List<YakuName> DetectYaku(int[] all, ParsedHand hand, GameContext ctx, bool reliableOnly)
    {
        var yaku = new List<YakuName>();
        bool open = !hand.IsClosed;
        // Kuitan defaults to allowed when no context or setting is given. A closed hand may always
        // take tanyao.
        bool kuitanOk = !open || (ctx?.KuitanEnabled ?? true);

        if (IsTanyao(all) && kuitanOk) yaku.Add(YakuName.Tanyao);

        var (numberSuits, hasHonor) = SuitProfile(all);
        bool single = numberSuits == 1;
        if (single && hasHonor) yaku.Add(YakuName.Honitsu);
        else if (single && !hasHonor) yaku.Add(YakuName.Chinitsu);

        if (HasYakuhai(all, ctx)) yaku.Add(YakuName.Yakuhai);
        if (IsToitoi(all, hand)) yaku.Add(YakuName.Toitoi);

        // A closed hand whose seven-pairs shanten is close and ahead of the
        // standard shape is treated as aiming for chiitoitsu.
        bool chiitoiForm = false;
        if (hand.IsClosed && hand.MeldCount == 0)
        {
            // The second argument is the meld count, which is 0 here because this path only runs
            // for a hand with no melds.
            int chiitoiShanten = ShantenCalculator.ChiitoitsuShanten(all, 0);
            // Chiitoitsu is assumed only when it is within two steps of completion and strictly
            // ahead of the standard shape. A tie goes to the standard shape.
            chiitoiForm = chiitoiShanten <= 2
                && chiitoiShanten < ShantenCalculator.StandardShanten(all, 0);
        }

        if ((hand.IsClosed && IsChiitoitsu(hand)) || chiitoiForm)
            yaku.Add(YakuName.Chiitoitsu);

        // Split-dependent yaku are skipped for a seven-pairs hand, because pairs can look like the
        // runs these count-based checks search for.
        if (!reliableOnly && !chiitoiForm)
        {
            if (HasSanshoku(all)) yaku.Add(YakuName.Sanshoku);
            if (HasIttsuu(all)) yaku.Add(YakuName.Ittsuu);
            if (hand.IsClosed && HasIipeiko(all)) yaku.Add(YakuName.Iipeiko);
        }

        return yaku;
    }

    // At tenpai: does any completing tile give a yaku other than riichi?
    // Pinfu is not checked here.
    public bool HasNonRiichiYakuAtTenpai(ParsedHand hand, GameContext ctx)
    {
        // This is the hand's own array, not a copy, and each candidate tile is added and then
        // removed again. Any exception in between would leave the caller's hand altered.
        int[] concealed = hand.ConcealedCounts;
        for (int idx = 0; idx < TileCode.Count; idx++)
        {
            if (concealed[idx] >= 4) continue;
            concealed[idx]++;

            // The hand is mutated in place through the shared ConcealedCounts array, so every path
            // out of this iteration must undo the increment before returning or moving on; a
            // missed decrement would leave the caller's hand one tile heavier.
            bool completed = ShantenCalculator.Calculate(hand).Shanten == -1;
            if (completed)
            {
                int[] merged = MergedCounts(hand);
                bool yakuAvailable = DetectYaku(merged, hand, ctx, reliableOnly: false).Count > 0;
                concealed[idx]--;
                if (yakuAvailable) return true;
                continue;
            }
            concealed[idx]--;
        }
        return false;
    }

    // Can this completed hand win by ron on the specific discarded tile?
    public bool HasYakuOnRon(ParsedHand hand, string winningTile, GameContext ctx)
    {
        // The winning tile is pushed into the hand's own counts and taken out again before
        // returning, so the caller sees the hand unchanged.
        int[] concealed = hand.ConcealedCounts;
        int idx = TileCode.ToIndex(winningTile);
        // A fifth copy of a tile cannot exist, so a ron on a tile already held four times is
        // refused outright.
        if (concealed[idx] >= 4) return false;
        concealed[idx]++;

        bool completed = ShantenCalculator.Calculate(hand).Shanten == -1;
        bool yaku = false;
        if (completed)
        {
            int[] merged = MergedCounts(hand);
            yaku = DetectYaku(merged, hand, ctx, reliableOnly: false).Count > 0;
            // Pinfu is only tried when no other yaku is found, because it needs the specific
            // winning tile. DetectYaku works on counts alone and cannot see the wait.
            if (!yaku) yaku = IsPinfuWin(hand, idx, ctx);
        }
        concealed[idx]--;
        return yaku;
    }

    public bool HasYakuOnTsumo(ParsedHand hand, GameContext ctx)
    {
        // Menzen tsumo makes any closed hand winnable on a self-draw, so only open hands need a
        // yaku scan.
        if (hand.IsClosed) return true;   // closed tsumo is always a yaku
        int[] merged = MergedCounts(hand);
        return DetectYaku(merged, hand, ctx, reliableOnly: false).Count > 0;
    }

    // Pinfu-style ron: a closed hand with a pair that is neither a dragon nor
    // the seat/round wind, and the remaining tiles all split into runs, one of
    // which holds the winning tile on a two-sided edge.
    private static bool IsPinfuWin(ParsedHand hand, int winTile, GameContext ctx)
    {
        if (!hand.IsClosed || hand.MeldCount > 0) return false;
        if (!TileCode.IsNumberSuit(winTile)) return false;

        int[] concealed = hand.ConcealedCounts;
        for (int pairIdx = 0; pairIdx < TileCode.Count; pairIdx++)
        {
            // Indices 31 to 33 are the dragons, so only number tiles and winds may serve as the
            // pair here.
            if (concealed[pairIdx] < 2 || pairIdx >= 31) continue;   // dragons are never a pinfu pair
            if (ctx?.SeatWind != null && pairIdx == TileCode.ToIndex(ctx.SeatWind)) continue;
            if (ctx?.RoundWind != null && pairIdx == TileCode.ToIndex(ctx.RoundWind)) continue;

            // The pair is taken out and put back around the run check. The counts are restored
            // before the next candidate pair, so each candidate starts from the same hand.
            concealed[pairIdx] -= 2;
            bool ok = AllRunsWithRyanmenOn(concealed, winTile);
            concealed[pairIdx] += 2;
            if (ok) return true;
        }
        return false;
    }

    // Greedily splits the counts into runs from the lowest tile upward; fails
    // as soon as a tile can't start a run.
    private static bool AllRunsWithRyanmenOn(int[] counts, int winTile)
    {
        // Works on a copy because the greedy split consumes tiles and may fail partway through.
        int[] remaining = (int[])counts.Clone();
        bool found = false;
        for (int idx = 0; idx < TileCode.Count; idx++)
        {
            while (remaining[idx] > 0)
            {
                // A tile that cannot start a run ends the split. Honors and ranks 8 and 9 can
                // never be the lowest tile of a run, and because the scan goes upward, any tile
                // left over here has nothing below it to join.
                if (!TileCode.IsNumberSuit(idx) || TileCode.RankOf(idx) > 7)
                    return false;

                int i1 = idx + 1, i2 = idx + 2;
                if (remaining[i1] <= 0 || remaining[i2] <= 0) return false;
                remaining[idx]--;
                remaining[i1]--;
                remaining[i2]--;

                int rank = TileCode.RankOf(idx);
                // Winning on the low end of 7-8-9 is a one-sided wait. Rank 6 or below still
                // leaves room on the high side. For example, a 3-4-5 run won on the 3 could also
                // have been won on the 6.
                bool leftAnchor = winTile == idx && rank <= 6;   // not a penchan 89 wait
                // Winning on the high end of 1-2-3 is a one-sided wait. Rank 2 or above means the
                // tile below the run also exists. For example, a 2-3-4 run won on the 4 could also
                // have been won on the 1.
                bool rightAnchor = winTile == idx + 2 && rank >= 2;  // not a penchan 12 wait
                if (leftAnchor || rightAnchor) found = true;
            }
        }
        return found;
    }

    // Does this hand have at least one yaku if it completes right now - aka
    // is this a viable tenpai to hold/run, or is it currently yaku-less?
    public bool HasYakuAtTenpai(ParsedHand hand, GameContext ctx)
    {
        // A closed hand can always declare riichi, so it is treated as having a yaku without
        // scanning its waits.
        if (hand.IsClosed) return true;   // riichi counts as a yaku

        int[] concealed = hand.ConcealedCounts;
        for (int idx = 0; idx < TileCode.Count; idx++)
        {
            if (concealed[idx] >= 4) continue;
            concealed[idx]++;

            bool completed = ShantenCalculator.Calculate(hand).Shanten == -1;
            if (completed)
            {
                int[] merged = MergedCounts(hand);
                // Only the reliable-only pass counts here, so sanshoku, ittsuu and iipeiko, which
                // are read loosely from tile counts, do not make an open hand look yaku-bearing.
                bool yakuAvailable = DetectYaku(merged, hand, ctx, reliableOnly: true).Count > 0;
                concealed[idx]--;  // restore
                if (yakuAvailable) return true;
                continue;
            }
            concealed[idx]--;
        }
        return false;
    }

    // Does the current (not-yet-tenpai) hand have ANY plausible path to a
    // yaku?
    public bool HasYakuPotential(ParsedHand hand, GameContext ctx)
    {
        int[] merged = MergedCounts(hand);
        if ((hand.IsClosed || (ctx?.KuitanEnabled ?? true)) && IsTanyao(merged)) return true;
        // A hand with tiles from only one number suit still counts as having potential even if
        // honors are mixed in, because that covers both honitsu and chinitsu.
        if (SuitProfile(merged).NumberSuits == 1) return true;  // honitsu/chinitsu shape
        // A pair of dragons is counted as potential because one more copy makes a yakuhai triplet.
        for (int i = 31; i <= 33; i++)
            if (merged[i] >= 2) return true;            // dragons
        if (ctx?.SeatWind != null && merged[TileCode.ToIndex(ctx.SeatWind)] >= 2) return true;
        if (ctx?.RoundWind != null && merged[TileCode.ToIndex(ctx.RoundWind)] >= 2) return true;
        return false;
    }

    // ---------------------------------------------------------------------
    // Individual yaku detectors (over a merged 34-count "everything counts
    // toward the 14" array).
    // ---------------------------------------------------------------------

    private static bool IsTanyao(int[] all)
    {
        for (int i = 0; i < TileCode.Count; i++)
            if (all[i] > 0 && TileCode.IsTerminalOrHonor(i)) return false;
        return true;
    }

    // (number of distinct number-suits present, any honors present)
    private static (int NumberSuits, bool HasHonor) SuitProfile(int[] all)
    {
        var has = new bool[3];
        bool honor = false;
        for (int i = 0; i < TileCode.Count; i++)
        {
            if (all[i] == 0) continue;
            if (TileCode.IsHonor(i)) honor = true;
            else has[TileCode.SuitOf(i)] = true;
        }
        int count = (has[0] ? 1 : 0) + (has[1] ? 1 : 0) + (has[2] ? 1 : 0);
        return (count, honor);
    }

    private static bool HasYakuhai(int[] all, GameContext ctx)
    {
        // Dragon triplets always count. Winds count only when they match the seat or round wind
        // given in the context, and with a null context no wind can count.
        for (int i = 31; i <= 33; i++)   // dragons
            if (all[i] >= 3) return true;
        if (ctx?.SeatWind != null && all[TileCode.ToIndex(ctx.SeatWind)] >= 3) return true;
        if (ctx?.RoundWind != null && all[TileCode.ToIndex(ctx.RoundWind)] >= 3) return true;
        return false;
    }

    private static bool IsToitoi(int[] all, ParsedHand hand)
    {
        int triplets = 0;
        int pairs = 0;
        // A chi breaks toitoi regardless of the concealed tiles.
        foreach (var m in hand.Melds)
            if (m.Kind == MeldKind.Chi) return false;

        for (int i = 0; i < TileCode.Count; i++)
        {
            int c = hand.ConcealedCounts[i];
            if (c == 0) continue;
            // Any concealed single rules out an all-triplets shape. This runs on the concealed
            // counts, not the merged counts, so meld tiles never count as singles.
            if (c == 1) return false;           // a dangling single breaks it
            if (c == 2) pairs++;
            else if (c >= 3) triplets++;
        }
        if (pairs > 1) return false;            // only one pair is allowed

        int completeSets = triplets + hand.MeldCount;
        // At least two sets-or-pair in total are needed, so a hand with only one concealed triplet
        // and nothing else does not qualify.
        return pairs <= 1 && completeSets + pairs >= 2;
    }

    private static bool IsChiitoitsu(ParsedHand hand)
    {
        int pairs = 0;
        for (int i = 0; i < TileCode.Count; i++)
        {
            int c = hand.ConcealedCounts[i];
            if (c == 0) continue;
            if (c == 2) pairs++;
            else if (c != 1) return false;      // a set of 3/4 can't be paired off into chiitoi anyway
        }
        // This needs exactly seven pairs. Four of a kind returns false, and singles are allowed
        // through, but any single makes seven pairs impossible in a 13 or 14 tile hand.
        return pairs == 7;
    }

    private static bool HasSanshoku(int[] all)
    {
        for (int rank = 0; rank <= 6; rank++)
        {
            // Indices 0, 9 and 18 begin the three number suits. The check only asks whether the
            // same three ranks are present in every suit, not whether they actually form runs.
            if (all[rank] > 0 && all[rank + 1] > 0 && all[rank + 2] > 0
                && all[9 + rank] > 0 && all[9 + rank + 1] > 0 && all[9 + rank + 2] > 0
                && all[18 + rank] > 0 && all[18 + rank + 1] > 0 && all[18 + rank + 2] > 0)
                return true;
        }
        return false;
    }

    private static bool HasIttsuu(int[] all)
    {
        for (int suit = 0; suit < 3; suit++)
        {
            int baseIdx = suit * 9;
            bool complete = true;
            // Every rank from 1 to 9 of one suit must be present at least once. How the tiles
            // split into sets is not checked.
            for (int r = 0; r < 9; r++)
                if (all[baseIdx + r] == 0) { complete = false; break; }
            if (complete) return true;
        }
        return false;
    }

    private static bool HasIipeiko(int[] all)
    {
        for (int suit = 0; suit < 3; suit++)
        {
            int baseIdx = suit * 9;
            for (int rank = 0; rank <= 6; rank++)
            {
                // Two copies each of three consecutive ranks in one suit are enough to count.
                if (all[baseIdx + rank] >= 2 && all[baseIdx + rank + 1] >= 2 && all[baseIdx + rank + 2] >= 2)
                    return true;
            }
        }
        return false;
    }

    private static double HanValue(YakuName yaku, bool closed) => yaku switch
    {
        YakuName.Tanyao => 1,
        YakuName.Yakuhai => 1,
        YakuName.Honitsu => closed ? 3 : 2,
        YakuName.Chinitsu => closed ? 6 : 5,
        YakuName.Toitoi => 2,
        YakuName.Chiitoitsu => 2,
        YakuName.Sanshoku => closed ? 2 : 1,
        YakuName.Ittsuu => closed ? 2 : 1,
        YakuName.Pinfu => 1,
        YakuName.Iipeiko => 1,
        YakuName.Riichi => 1,
        _ => 0,
    };

    private static int[] MergedCounts(ParsedHand hand)
    {
        // This clones the array so that adding meld tiles never changes the hand's concealed
        // counts. Each meld adds its real tile count, so a kan adds four here even though
        // LogicalTileCount counts it as three.
        var all = (int[])hand.ConcealedCounts.Clone();
        foreach (var m in hand.Melds)
            foreach (var idx in m.TileIndices)
                all[idx]++;
        return all;
    }

    private static string BuildSummary(int dora, IReadOnlyList<YakuName> yaku, bool closed, bool hasYakuAtTenpai, int shanten)
    {
        var parts = new List<string>();
        if (closed) parts.Add("closed");
        if (yaku.Count > 0) parts.Add(string.Join("+", yaku));
        if (dora > 0) parts.Add($"dora {dora}");
        // The missing-yaku warning appears only at tenpai.
        if (shanten == 0 && !hasYakuAtTenpai) parts.Add("NO YAKU");
        return parts.Count > 0 ? string.Join(", ", parts) : "no value yet";
    }
}

/// <summary>An opponent's discard that may be called.</summary>
public sealed class CallOpportunity
{
    public required string DiscardedTile { get; init; }        // e.g. "7p"
    public RelativeSeat FromSeat { get; init; }                // who discarded it
}

/// <summary>Everything the decision engine needs for one moment.</summary>
public sealed class AdvisorInput
{
    public required IReadOnlyList<string> ConcealedTiles { get; init; }   // 13 or 14
    public required IReadOnlyDictionary<string, int> RemainingWall { get; init; } // remaining unseen count per tile
    public GameContext Context { get; init; }                  // null = neutral defaults
    public CallOpportunity Call { get; init; }                  // null = not a call moment
    public IReadOnlyList<string> PlayerDiscards { get; init; }
    public bool PlayerInRiichi { get; init; }
    public IReadOnlyList<MeldInput> Melds { get; init; } =
        Array.Empty<MeldInput>();
}

/// <summary>One discard candidate, ranked.</summary>
public sealed class DiscardSuggestion
{
    public required string Tile { get; init; }         // notation, e.g. "8p"
    public int ResultingShanten { get; init; }
    public int UkeireTypes { get; init; }              // distinct acceptance tile types after this discard
    public int UkeireWeighted { get; init; }           // total acceptance tiles accounting for remaining wall
    public double Score { get; set; }                  // higher = better move
    public SafetyLevel Safety { get; set; } = SafetyLevel.Unknown;
    public string Reasoning { get; set; } = "";

    public IReadOnlyList<UkeireTile> AcceptingTiles { get; init; }
        = Array.Empty<UkeireTile>();
    public bool KeepsClosed { get; init; }
    public bool YakulessTenpai { get; init; }
    public bool Furiten { get; init; }
    public double EstimatedHan { get; init; }
}

/// <summary>Riichi suggestion.</summary>
public sealed class RiichiSuggestion
{
    public bool ShouldRiichi { get; init; }
    public bool DamatenViable { get; init; }
    public int WaitTypes { get; init; }
    public int WaitWeighted { get; init; }
    public string Reasoning { get; init; } = "";
}

/// <summary>Self-kan suggestion: a concealed quad (ankan) or an upgrade of an
/// existing pon (shouminkan).</summary>
public sealed class SelfKanSuggestion
{
    public required string Tile { get; init; }          // notation, e.g. "9m"
    public bool IsClosed { get; init; }                 // true = ankan (concealed quad), false = shouminkan
    public bool ShouldKan { get; init; }
    public string Reasoning { get; init; } = "";
}

/// <summary>Redraw suggestion based on the number of terminal/honor types in hand.</summary>
public sealed class RedrawSuggestion
{
    public int TerminalHonorTypes { get; init; }
    public bool ShouldRedraw { get; init; }
    public string Reasoning { get; init; } = "";
}

/// <summary>Riichi defense analysis.</summary>
public sealed class DefenseAssessment
{
    public bool AnyRiichi { get; init; }
    public IReadOnlyList<DangerTile> TileSafety { get; init; } = Array.Empty<DangerTile>();
    public bool FoldRecommended { get; init; }
    public string SafestTile { get; init; }            // notation, or null
    public string Reasoning { get; init; } = "";
}

public readonly record struct DangerTile(string Tile, SafetyLevel Level,
    string Why);

/// <summary>Top-level result for one moment.</summary>
public sealed class AdvisorResult
{
    public int CurrentShanten { get; init; }
    public HandForm CurrentBestForm { get; init; }
    public bool WinAvailable { get; init; }
    public bool RonAvailable { get; init; }
    public IReadOnlyList<DiscardSuggestion> DiscardRanking { get; init; }
        = Array.Empty<DiscardSuggestion>();
    public DiscardSuggestion Recommended { get; init; }
    public RiichiSuggestion Riichi { get; init; }
    public CallSuggestion Call { get; init; }
    public SelfKanSuggestion SelfKan { get; init; }
    public RedrawSuggestion Redraw { get; init; }
    public DefenseAssessment Defense { get; init; }
    public string BoardWarning { get; init; }
    public AdvisorCapabilities Capabilities { get; init; }
    public IReadOnlyList<UkeireTile> CurrentAcceptance { get; init; }
        = Array.Empty<UkeireTile>();
    public IReadOnlyList<string> DoraTiles { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Reasoning { get; init; } = Array.Empty<string>();

    /// <summary>Result for a moment where the hand could not be read.</summary>
    public static AdvisorResult Unreadable() => new()
    {
        Capabilities = AdvisorCapabilities.None,
        CurrentShanten = int.MaxValue,
    };
}

/// <summary>One call-opportunity moment: pon/kan/chi of a just-discarded tile.</summary>
public sealed class CallSuggestion
{
    public bool CanPon { get; init; }
    public bool CanChi { get; init; }
    public bool CanKan { get; init; }
    public CallRecommendation Recommendation { get; init; }
    public IReadOnlyList<string> ChiOptions { get; init; } = Array.Empty<string>();
    public string ChiTiles { get; init; }                // e.g. "4m 5m"
    public string CalledTile { get; init; }              // the tile being taken (notation)
    public bool WouldLoseOnlyYaku { get; init; }
    public int ShantenIfCalled { get; init; }
    public int ShantenIfPass { get; init; }
    public string Reasoning { get; init; } = "";
}

/// <summary>A meld as read from the table: 3 or 4 tiles in notation, with an
/// optional kind (inferred from the tiles when missing).</summary>
public sealed class MeldInput
{
    public IReadOnlyList<string> Tiles { get; }
    public MeldKind? Kind { get; }

    public MeldInput(IReadOnlyList<string> tiles, MeldKind? kind = null)
    {
        if (tiles == null || tiles.Count < 3 || tiles.Count > 4)
            throw new ArgumentException("A meld must have 3 or 4 tiles.");
        Tiles = tiles;
        Kind = kind;
    }

    public static MeldKind InferKindFromTiles(IReadOnlyList<string> tiles)
    {
        int[] indices = tiles.Select(TileCode.ToIndex).OrderBy(i => i).ToArray();
        bool allSame = indices.All(i => i == indices[0]);
        // Any four-tile meld is taken to be an open kan. Closed or added kans must be passed in
        // with an explicit kind.
        if (indices.Length == 4) return MeldKind.OpenKan;
        if (allSame) return MeldKind.Pon;
        return MeldKind.Chi;
    }

    public static bool IsLegalShape(IReadOnlyList<string> tiles)
    {
        if (tiles.Count is not (3 or 4)) return false;

        int[] idx = tiles.Select(TileCode.ToIndex).OrderBy(i => i).ToArray();
        // Three or four identical tiles are legal whether or not they are honors. A run must have
        // exactly three tiles in a number suit.
        if (idx.All(i => i == idx[0])) return true;
        if (idx.Length != 3) return false;
        if (!TileCode.IsNumberSuit(idx[0])) return false;
        // The suit check on the first and last tiles stops a run from crossing a suit boundary.
        // For example, 8-9 of one suit followed by 1 of the next suit has consecutive indices but
        // is not a run.
        return TileCode.SuitOf(idx[0]) == TileCode.SuitOf(idx[2])
            && idx[1] == idx[0] + 1 && idx[2] == idx[1] + 1;
    }

    // Turns a misread meld into a legal one where possible: two identical
    // tiles become a closed kan, and a 4-tile read drops one stray tile.
    public static MeldInput TryRepair(IReadOnlyList<string> tiles)
    {
        if (tiles == null) return null;

        // Two matching tiles read as a meld are taken to be a closed kan whose two hidden tiles
        // were not read, so the same tile is added twice more.
        if (tiles.Count == 2 && TileCode.ToIndex(tiles[0]) == TileCode.ToIndex(tiles[1]))
        {
            string tile = TileCode.ToNotation(TileCode.ToIndex(tiles[0]));
            return new MeldInput(new[] { tiles[0], tiles[1], tile, tile }, MeldKind.ClosedKan);
        }

        if (tiles.Count is not (3 or 4)) return null;
        if (IsLegalShape(tiles)) return new MeldInput(tiles);

        if (tiles.Count == 4)
        {
            // Tiles are dropped in order, so if several drops would work, the first in reading
            // order wins.
            for (int drop = 0; drop < 4; drop++)
            {
                var rest = tiles.Where((_, i) => i != drop).ToList();
                if (IsLegalShape(rest)) return new MeldInput(rest);
            }
        }
        return null;
    }
}

/// <summary>A parsed meld: its kind and sorted tile indices.</summary>
public sealed class Meld
{
    public MeldKind Kind { get; }
    public IReadOnlyList<int> TileIndices { get; }

    public Meld(MeldKind kind, IReadOnlyList<int> tileIndices)
    {
        Kind = kind;
        TileIndices = tileIndices;
    }

    public bool IsKan => Kind is MeldKind.OpenKan or MeldKind.ClosedKan or MeldKind.AddedKan;
    public bool IsConcealed => Kind == MeldKind.ClosedKan;
    public bool IsTriplet => Kind == MeldKind.Pon || IsKan;
    public int FirstTile => TileIndices[0];

    public static Meld FromInput(MeldInput input)
    {
        MeldKind kind = input.Kind ?? MeldInput.InferKindFromTiles(input.Tiles);
        int[] indices = input.Tiles.Select(TileCode.ToIndex).OrderBy(i => i).ToArray();
        return new Meld(kind, indices);
    }
}

/// <summary>A hand as 34 concealed tile counts plus its melds and red-five count.</summary>
public sealed class ParsedHand
{
    public int[] ConcealedCounts { get; }
    public IReadOnlyList<Meld> Melds { get; }
    public int AkaCount { get; }

    public ParsedHand(int[] concealedCounts, IReadOnlyList<Meld> melds, int akaCount)
    {
        // The hand must have exactly 34 counts, one per tile type. A null meld list becomes empty,
        // so Melds is never null.
        if (concealedCounts == null || concealedCounts.Length != TileCode.Count)
            throw new ArgumentException("concealedCounts must have length 34.");
        ConcealedCounts = concealedCounts;
        Melds = melds ?? Array.Empty<Meld>();
        AkaCount = akaCount;
    }

    public int MeldCount => Melds.Count;

    public int ConcealedTileCount
    {
        get
        {
            int total = 0;
            foreach (int c in ConcealedCounts) total += c;
            return total;
        }
    }

    /// <summary>
    /// A hand with only closed kans still counts as closed, and a hand with no melds is closed too.
    /// </summary>
    public bool IsClosed => Melds.All(m => m.IsConcealed);

    // Every meld (kans included) counts as three tiles.
    public int LogicalTileCount => ConcealedTileCount + 3 * MeldCount;
    public bool IsValid => LogicalTileCount == 13 || LogicalTileCount == 14;
    public bool HasDraw => LogicalTileCount == 14;

    /// <summary>
    /// The counts are copied but the meld list is shared, so the clone can be changed safely only
    /// through its counts.
    /// </summary>
    public ParsedHand Clone() => new((int[])ConcealedCounts.Clone(), Melds, AkaCount);

    public static ParsedHand FromNotations(IEnumerable<string> concealed, IEnumerable<MeldInput> melds = null)
    {
        var counts = new int[TileCode.Count];
        int aka = 0;
        foreach (var tile in concealed)
        {
            counts[TileCode.ToIndex(tile)]++;
            // A red five is counted both as its ordinary five, through its index, and as one aka.
            if (TileCode.IsAka(tile)) aka++;
        }

        var parsedMelds = new List<Meld>();
        if (melds != null)
        {
            foreach (var m in melds)
            {
                parsedMelds.Add(Meld.FromInput(m));
                aka += m.Tiles.Count(TileCode.IsAka);
            }
        }
        return new ParsedHand(counts, parsedMelds, aka);
    }
}

public readonly struct ShantenResult
{
    public int Shanten { get; }
    public HandForm BestForm { get; }

    public ShantenResult(int shanten, HandForm bestForm)
    {
        Shanten = shanten;
        BestForm = bestForm;
    }

    /// <summary>
    /// By this convention 0 means tenpai and -1 means a complete hand, which the estimator relies
    /// on when it tests "== -1" after adding a tile.
    /// </summary>
    public bool IsTenpai => Shanten == 0;
    public bool IsComplete => Shanten < 0;
}
