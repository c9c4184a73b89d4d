namespace GameModel;

/// <summary>
/// Advises whether to pon, chi, or pass when a new tile is discarded.
/// Recommends by ordering calls first on shanten and then on the quality of the resulting hand.
/// </summary>
public sealed class CallAdvisor
{
    private readonly HandValueEstimator valueEstimator = new();
    private readonly UkeireCalculator ukeire = new();

    public CallSuggestion Evaluate(ParsedHand hand, CallOpportunity call, GameContext ctx, bool foldRecommended = false,
        IReadOnlyDictionary<string, int>? wall = null, IReadOnlyList<string>? playerDiscards = null)
    {
        // The discarded tile is turned into the 0–33 index that ConcealedCounts uses, so the
        // counts below are read for that same tile.
        int tile = TileCode.ToIndex(call.DiscardedTile);
        int[] counts = hand.ConcealedCounts;

        // Two copies make a pon and three an open kan, so a hand that can kan always offers pon as
        // well and both go into the options.
        bool canPon = counts[tile] >= 2;
        bool canKan = counts[tile] >= 3;
        // Chi is only allowed from the player on the left; from any other seat this list stays
        // empty and no chi option is built.
        var chiPairs = call.FromSeat == RelativeSeat.Left ? ChiPairs(counts, tile) : new();
        bool canChi = chiPairs.Count > 0;

        int current = ShantenCalculator.Calculate(hand).Shanten;

        // Gather the callable options as (kind, resulting hand, label).
        var options = new List<(CallRecommendation rec, int shanten, ParsedHand after, string label)>();
        if (canPon)
            options.Add((CallRecommendation.Pon, CalledShanten(hand, MeldKind.Pon, [tile, tile, tile], [tile, tile]),
                AfterCall(hand, MeldKind.Pon, [tile, tile, tile], [tile, tile]), "pon"));
        if (canKan)
            options.Add((CallRecommendation.Kan, CalledShanten(hand, MeldKind.OpenKan, [tile, tile, tile, tile], [tile, tile, tile]),
                AfterCall(hand, MeldKind.OpenKan, [tile, tile, tile, tile], [tile, tile, tile]), "kan"));

        var chiOptions = new List<string>();
        foreach (var (t1, t2) in chiPairs)
        {
            // The meld is stored sorted by index, so a called 2s with 1s3s gives the meld 1s2s3s
            // whatever the order of the pair.
            var meldIdx = new[] { t1, t2, tile }.OrderBy(x => x).ToArray();
            chiOptions.Add("chi " + TileCode.ToNotation(t1) + TileCode.ToNotation(t2));
            options.Add((CallRecommendation.Chi, CalledShanten(hand, MeldKind.Chi, meldIdx, [t1, t2]),
                AfterCall(hand, MeldKind.Chi, meldIdx, [t1, t2]), $"chi {TileCode.ToNotation(t1)}{TileCode.ToNotation(t2)}"));
        }

        // When folding is recommended, never open the hand; pass.
        if (foldRecommended && options.Count > 0)
        {
            return new CallSuggestion
            {
                CanPon = canPon,
                CanChi = canChi,
                CanKan = canKan,
                ChiOptions = chiOptions,
                CalledTile = call.DiscardedTile,
                Recommendation = CallRecommendation.Pass,
                ShantenIfCalled = current,
                ShantenIfPass = current,
                Reasoning = "An opponent is in riichi. Do not open your hand to push; pass and fold.",
            };
        }

        var recommendation = CallRecommendation.Pass;
        int resulting = current;
        bool lossyYaku = false;
        string? chiTiles = null;
        string reasoning;

        if (options.Count == 0)
        {
            reasoning = "Nothing callable from this tile.";
        }
        else
        {
            // Pick the call that lowers shanten; among ties take the one leaving the most wins.
            var best = options.OrderBy(o => o.shanten).ThenByDescending(o => wall is null ? 0 : PostCallAcceptance(o.after, wall)).First();

            resulting = best.shanten;
            // Reaching the same shanten does not count as progress, because opening the hand also
            // gives up riichi.
            bool worthCalling = best.shanten < current;

            // An open hand needs a yaku route after the call: a pon/kan of a yakuhai tile
            // or a route the estimator finds in the called hand.
            bool isTripletCall = best.rec is CallRecommendation.Pon or CallRecommendation.Kan;
            // Only a pon or kan can make a yakuhai triplet; a chi on an honour is never offered
            // since ChiPairs returns no pairs for honours.
            bool yakuhaiCall = isTripletCall && IsYakuhaiTile(tile, ctx);
            bool yakuRoute = yakuhaiCall || PostCallYakuRoute(best.after, ctx);

            // The checks run in this order: no yaku first, then furiten tenpai, then too early to
            // open. A call that fails one check falls into its pass message, and only one that
            // clears all three is recommended.
            if (worthCalling && !yakuRoute)
            {
                lossyYaku = true;
                reasoning = $"{Capitalize(best.label)} reaches {Describe(best.shanten)} but the open hand has no route to a yaku. Pass.";
            }
            else if (worthCalling && best.shanten == 0 && !PostCallHasNonFuritenTenpai(best.after, playerDiscards))
            {
                reasoning = $"{Capitalize(best.label)} reaches only a furiten tenpai (a winning tile is in your discards); " +
                            "it cannot ron and an open hand cannot riichi. Pass and stay closed.";
            }
            else if (worthCalling && hand.IsClosed && !yakuhaiCall && best.shanten > 1)
            {
                reasoning = $"{Capitalize(best.label)} reaches {Describe(best.shanten)}, but it is too early to open; stay closed for riichi.";
            }
            else if (worthCalling)
            {
                recommendation = best.rec;
                string label = Capitalize(best.label);
                if (best.rec == CallRecommendation.Chi)
                {
                    // The called tile plus the tiles chi'd with — the full run, e.g. 123, 456.
                    chiTiles = best.label["chi ".Length..];
                    label = ChiRun(call.DiscardedTile, chiTiles);
                }
                reasoning = $"{label} reaches {Describe(best.shanten)} (from {Describe(current)})" +
                            (yakuhaiCall ? " with a yakuhai triplet." : " and keeps a yaku route.");
            }
            else
            {
                reasoning = $"Calling does not improve your hand ({Describe(current)}).";
            }
        }

        return new CallSuggestion
        {
            CanPon = canPon,
            CanChi = canChi,
            CanKan = canKan,
            ChiOptions = chiOptions,
            Recommendation = recommendation,
            CalledTile = call.DiscardedTile,
            ChiTiles = chiTiles,
            WouldLoseOnlyYaku = lossyYaku,
            ShantenIfCalled = resulting,
            ShantenIfPass = current,
            Reasoning = reasoning,
        };
    }

    /// <summary>
    /// The full three-tile run for a chi: the called tile plus the two tiles chi'd with, sorted —
    /// e.g. called 2s with chi tiles 1s3s gives "123s"; called 7s with 5s6s gives "567s".
    /// </summary>
    private static string ChiRun(string calledTile, string chiTiles)
    {
        // Each tile notation is two characters long, so chiTiles must hold exactly four characters
        // for the ranges [..2] and [2..4].
        var tiles = new List<string> { calledTile, chiTiles[..2], chiTiles[2..4] };
        tiles.Sort((a, b) => TileCode.ToIndex(a).CompareTo(TileCode.ToIndex(b)));
        return string.Concat(tiles);
    }

    /// <summary>Shanten after calling, taken at the best discard from the called hand.</summary>
    private static int CalledShanten(ParsedHand hand, MeldKind kind, int[] meldTiles, int[] fromHand)
        => ShantenCalculator.BestDiscardShanten(AfterCall(hand, kind, meldTiles, fromHand));

    /// <summary>
    /// The best weighted acceptance of the post-call hand over every discard that keeps
    /// its best shanten.
    /// </summary>
    private int PostCallAcceptance(ParsedHand postCall, IReadOnlyDictionary<string, int> wall)
    {
        var counts = postCall.ConcealedCounts;
        int shanten = ShantenCalculator.BestDiscardShanten(postCall);
        int best = 0;
        // Each discard is tried in place by changing the shared counts array and is restored before
        // the next one.
        for (int t = 0; t < TileCode.Count; t++)
        {
            if (counts[t] == 0) continue;
            // The counts array belongs to postCall, so lowering it changes the hand passed to
            // Calculate and Acceptance. Every lowering must be undone before the loop moves on.
            counts[t]--;
            if (ShantenCalculator.Calculate(postCall).Shanten == shanten)
            {
                int weighted = ukeire.Acceptance(postCall, wall).WeightedCount;
                if (weighted > best) best = weighted;
            }
            counts[t]++;
        }
        return best;
    }

    /// <summary>
    /// Whether the post-call hand keeps a yaku route, as valued by <see cref="HandValueEstimator"/>:
    /// for a discard reaching the best shanten, a yaku at tenpai when that is tenpai,
    /// otherwise a yaku potential check.
    /// </summary>
    private bool PostCallYakuRoute(ParsedHand postCall, GameContext ctx)
    {
        var counts = postCall.ConcealedCounts;
        int shanten = ShantenCalculator.BestDiscardShanten(postCall);
        for (int t = 0; t < TileCode.Count; t++)
        {
            if (counts[t] == 0) continue;
            // The same in-place trial as above: counts[t] is restored before an early return, so
            // postCall is left unchanged.
            counts[t]--;
            int s = ShantenCalculator.Calculate(postCall).Shanten;
            bool route = s == shanten && (s == 0
                ? valueEstimator.HasYakuAtTenpai(postCall, ctx)
                : valueEstimator.HasYakuPotential(postCall, ctx));
            counts[t]++;
            if (route) return true;
        }
        return false;
    }

    /// <summary>
    /// True when some discard from the post-call hand reaches a tenpai that is not furiten,
    /// or when no discard reaches tenpai at all. False means calling only reaches a furiten tenpai.
    /// </summary>
    private bool PostCallHasNonFuritenTenpai(ParsedHand postCall, IReadOnlyList<string>? discards)
    {
        // With no discards known, furiten cannot be shown, so the call is treated as not furiten.
        if (discards is null || discards.Count == 0) return true; // nothing to check against
        var counts = postCall.ConcealedCounts;
        bool tenpai = false;
        for (int t = 0; t < TileCode.Count; t++)
        {
            if (counts[t] == 0) continue;
            counts[t]--;
            bool atTenpai = ShantenCalculator.Calculate(postCall).Shanten == 0;
            if (atTenpai) tenpai = true;
            bool usable = atTenpai && !ShantenCalculator.IsFuritenWait(postCall, discards);
            counts[t]++;
            if (usable) return true;
        }
        // This is false only when some discard reaches tenpai but every such tenpai is furiten.
        return !tenpai; // a call that only reaches a non-tenpai hand still leaves chances elsewhere
    }

    /// <summary>The hand after a meld: the claimed tile joins the open set, the rest come off concealed.</summary>
    private static ParsedHand AfterCall(ParsedHand hand, MeldKind kind, int[] meldTiles, int[] fromHand)
    {
        // The counts are cloned so that the caller's hand, which is reused for every option, is
        // not changed.
        var counts = (int[])hand.ConcealedCounts.Clone();
        foreach (int tile in fromHand) counts[tile]--;
        var melds = new List<Meld>(hand.Melds) { new(kind, meldTiles) };
        return new ParsedHand(counts, melds, hand.AkaCount);
    }

    /// <summary>Index pairs of hand tiles that can chi with the given tile (non-honor only).</summary>
    private static List<(int a, int b)> ChiPairs(int[] counts, int t)
    {
        var result = new List<(int, int)>();
        if (!TileCode.IsNumberSuit(t)) return result;
        int rank = TileCode.RankOf(t);
        // suitBase is the index of the 1 of this suit. For example, a tile of rank 5 at index 13
        // gives a base of 9.
        int suitBase = t - (rank - 1);

        void Try(int r1, int r2)
        {
            // This bounds check keeps both ranks within 1 to 9. The rank guards below already
            // ensure this, so it is only a second line of defence.
            if (r1 < 1 || r2 > 9) return;
            int i1 = suitBase + (r1 - 1), i2 = suitBase + (r2 - 1);
            if (counts[i1] > 0 && counts[i2] > 0) result.Add((i1, i2));
        }
        // t is high: t-2,t-1; t is middle: t-1,t+1; t is low: t+1,t+2
        if (rank >= 3) Try(rank - 2, rank - 1);
        if (rank >= 2 && rank <= 8) Try(rank - 1, rank + 1);
        if (rank <= 7) Try(rank + 1, rank + 2);
        return result;
    }

    private static string Describe(int shanten) => shanten switch { 0 => "tenpai", 1 => "1-shanten", < 0 => "a win", _ => $"{shanten}-shanten" };
    private static string Capitalize(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s[1..];

    private static bool IsYakuhaiTile(int t, GameContext? ctx)
    {
        if (TileCode.IsNumberSuit(t)) return false;
        // This relies on the dragons 5z to 7z being the last honour indexes.
        if (t >= TileCode.ToIndex("5z")) return true; // any dragon
        // 1z = East, 2z = South, 3z = West, 4z = North
        if (ctx?.SeatWind is not null && t == TileCode.ToIndex(ctx.SeatWind)) return true;
        if (ctx?.RoundWind is not null && t == TileCode.ToIndex(ctx.RoundWind)) return true;
        return false;
    }
}
