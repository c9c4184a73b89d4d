namespace GameModel;

/// <summary>
/// Tracks opponents in riichi and judges how dangerous one's own remaining hand is.
/// </summary>
public sealed class DefenseAdvisor
{
    public DefenseAssessment Assess(IEnumerable<string> candidateDiscards, GameContext ctx,
        int playerShanten, double playerHan, int waitWeighted,
        IReadOnlyDictionary<string, int>? wall = null, bool playerHasDraw = true)
    {
        var candidates = candidateDiscards.ToList();
        var riichi = ctx.Opponents?.Where(o => o.HasDeclaredRiichi).ToList() ?? [];
        int n = riichi.Count;
        bool anyRiichi = n > 0;

        var tileList = new List<DangerTile>();
        string? safest = null;
        double safestScore = double.MaxValue;

        if (anyRiichi)
            foreach (var tile in candidates.Distinct())
            {
                // Tiles are scored only when someone is in riichi, so safest stays null otherwise.
                // Open-hand threats are not passed here, because only the riichi opponents are
                // given to DangerScore.
                var level = Classify(tile, riichi);
                double score = DangerScore(tile, riichi, wall);
                tileList.Add(new DangerTile(tile, level, Describe(level)));
                if (score < safestScore)
                {
                    safestScore = score;
                    safest = tile;
                }
            }

        // An opponent with 12 or more discards is late in the hand and likely near a win.
        bool opponentNearTenpai = (ctx.Opponents?.Count > 0
            ? ctx.Opponents.Max(o => o.DiscardPile.Count) : 0) >= 12;

        // The first candidate is taken to be the tile just drawn, and only when the player has a
        // draw.
        var held = playerHasDraw ? candidates.FirstOrDefault() : null;
        bool heldIsSafe = held is not null && Classify(held, riichi) == SafetyLevel.Genbutsu;

        bool fold;
        if (!anyRiichi)
            fold = false;
        else if (heldIsSafe && playerShanten <= 2)
            fold = false; // a completely safe tile costs nothing — never fold while advancing on it
        else if (playerShanten >= 2)
            fold = true;
        else if (playerShanten == 1)
        {
            // Against 2+ riichi only a big hand pushes; against one, a cheap hand, a narrow
            // wait or a late opponent means folding.
            fold = n >= 2
                ? playerHan < 5
                : playerHan < 3 || waitWeighted < 6 || opponentNearTenpai;
        }
        else // tenpai
        {
            // Against 2+ riichi push only a big hand; against one, fold only a cheap hand
            // with a very narrow wait.
            fold = n >= 2
                ? playerHan < 5
                : waitWeighted <= 2 && playerHan < 2;
        }

        string reasoning;
        if (!anyRiichi)
            reasoning = "No declared riichi.";
        else if (fold)
            reasoning = $"{n} opponent(s) in riichi and you are {DescribeShanten(playerShanten)}" +
                        (playerShanten == 0 ? $" ({waitWeighted}-tile wait)" : "") +
                        $". A push means dangerous tiles for little, so fold; safest discard is {safest}.";
        else if (heldIsSafe)
            reasoning = $"{n} opponent(s) in riichi, but you can advance your {DescribeShanten(playerShanten)} " +
                        "on a fully safe tile — keep pushing while it costs nothing.";
        else
            reasoning = $"{n} opponent(s) in riichi. Your {DescribeShanten(playerShanten)} is worth pushing, " +
                        "but favour safer tiles.";

        return new DefenseAssessment
        {
            AnyRiichi = anyRiichi,
            TileSafety = tileList,
            FoldRecommended = fold,
            SafestTile = safest,
            Reasoning = reasoning,
        };
    }

    /// <summary>
    /// How likely a tile is to deal into the threats, in arbitrary comparable units (0 for a
    /// tile safe against every threat). The worst threat sets the score: against a riichi the
    /// weight is 1; against an open hand it grows with its meld count and a dragon pon or kan.
    /// </summary>
    public static double DangerScore(string tile, IReadOnlyList<OpponentState> threats,
        IReadOnlyDictionary<string, int>? wall = null)
    {
        if (threats.Count == 0) return 0;
        int idx = TileCode.ToIndex(tile);
        double worst = 0;
        foreach (var opp in threats)
        {
            // An open hand with no melds gets weight 0 and is skipped, so an empty or all-closed
            // threat list scores 0.
            double weight = ThreatWeight(opp);
            if (weight <= 0) continue;
            double score = weight * PerOpponentDanger(idx, tile, opp, wall);
            if (score > worst) worst = score;
        }
        return worst;
    }

    private static double ThreatWeight(OpponentState opp)
    {
        if (opp.HasDeclaredRiichi) return 1.0;
        int melds = opp.Melds?.Count ?? 0;
        if (melds == 0) return 0; // closed hands get no evidence of danger
        // A dragon meld raises the weight by 1.4, for example 3 melds give 0.7 × 1.4 = 0.98. At 4
        // or more melds, 0.9 × 1.4 is clamped to 1.
        double w = melds switch { 1 => 0.2, 2 => 0.45, 3 => 0.7, _ => 0.9 };
        if (HasValueMeld(opp)) w *= 1.4; // dragon pon or kan — yaku-bearing, fast hand
        return Math.Clamp(w, 0, 1);
    }

    /// <summary>A pon or kan of a dragon.</summary>
    private static bool HasValueMeld(OpponentState opp) =>
        opp.Melds is not null && opp.Melds.Any(m =>
            m.Tiles.Count >= 3
            && m.Tiles[0] is "5z" or "6z" or "7z"
            && m.Tiles.All(t => TileCode.ToIndex(t) == TileCode.ToIndex(m.Tiles[0])));

    /// <summary>
    /// One opponent's danger for a tile: 0 for a genbutsu, 4 for suji or an already discarded
    /// honour, otherwise the shape baseline. Lowered when at most one copy is left in the wall,
    /// raised for a suit an open hand is collecting.
    /// </summary>
    private static double PerOpponentDanger(int idx, string tile, OpponentState opp,
        IReadOnlyDictionary<string, int>? wall)
    {
        if (IsGenbutsu(idx, opp)) return 0;
        // Suji or a trapped honour scores 4, below every baseline of 6 to 16. Both multipliers can
        // apply together, for example 16 × 0.6 × 1.6 = 15.36.
        double danger = IsSuji(idx, opp) || IsTrappedHonor(idx, opp) ? 4.0 : ShapeDanger(idx);
        if (wall is not null && wall.TryGetValue(tile, out int left) && left <= 1)
            danger *= 0.6; // at most one copy left outside your own hand
        // The suit-collecting boost is skipped for riichi opponents, because their melds are not
        // expected.
        if (!opp.HasDeclaredRiichi && IsCollectingSuit(idx, opp))
            danger *= 1.6; // an all-in suit: hardly anything has been discarded from it
        return danger;
    }

    /// <summary>Baseline danger by tile type against an unknown hand (6 to 16).</summary>
    private static double ShapeDanger(int idx)
    {
        if (TileCode.IsHonor(idx)) return 6;
        int rank = TileCode.RankOf(idx);
        // Terminals (1/9) and honours are the classic safe discards; 4 to 6 are the most
        // exposed, while 2, 3, 7 and 8 lie in between.
        if (rank == 1 || rank == 9) return 6;
        if (rank >= 4 && rank <= 6) return 16;
        return 11;
    }

    /// <summary>
    /// An all-in suit: the opponent holds an open meld in the suit and has discarded at most
    /// one tile of it.
    /// </summary>
    private static bool IsCollectingSuit(int idx, OpponentState opp)
    {
        if (!TileCode.IsNumberSuit(idx) || opp.Melds is null) return false;
        int suit = TileCode.SuitOf(idx);
        bool usedInMeld = opp.Melds.Any(m => m.Tiles.Any(t =>
        {
            int ti = TileCode.ToIndex(t);
            return TileCode.IsNumberSuit(ti) && TileCode.SuitOf(ti) == suit;
        }));
        if (!usedInMeld) return false;
        return opp.DiscardPile.Count(d =>
        {
            int di = TileCode.ToIndex(d);
            return TileCode.IsNumberSuit(di) && TileCode.SuitOf(di) == suit;
        }) <= 1;
    }

    private static string DescribeShanten(int shanten) => shanten switch { < 0 => "complete", 0 => "tenpai", 1 => "1-shanten", _ => $"{shanten}-shanten" };

    // Per-opponent classification

    /// <summary>Safety of a tile aggregated over every opponent in riichi (1v1 in practice).</summary>
    public static SafetyLevel Classify(string tile, IReadOnlyList<OpponentState> riichiOpponents)
    {
        if (riichiOpponents.Count == 0) return SafetyLevel.Unknown;
        int idx = TileCode.ToIndex(tile);
        bool allGenbutsu = true, allSafe = true;
        foreach (var opp in riichiOpponents)
        {
            bool genbutsu = IsGenbutsu(idx, opp);
            if (!genbutsu) allGenbutsu = false;
            // suji / honor "trap" still counts as relatively safe, not fully safe
            if (!genbutsu && !IsSuji(idx, opp) && !IsTrappedHonor(idx, opp)) allSafe = false;
        }
        if (allGenbutsu) return SafetyLevel.Genbutsu;
        if (allSafe) return SafetyLevel.Suji;
        return SafetyLevel.Dangerous;
    }

    private static bool IsGenbutsu(int idx, OpponentState opp) =>
        opp.DiscardPile.Any(d => TileCode.ToIndex(d) == idx);

    /// <summary>Suji: e.g. a discarded 4s covers 1s and 7s.</summary>
    private static bool IsSuji(int idx, OpponentState opp)
    {
        if (!TileCode.IsNumberSuit(idx)) return false;
        int rank = TileCode.RankOf(idx), suitBase = idx - (rank - 1);
        bool Discarded(int r) => r >= 1 && r <= 9 && opp.DiscardPile.Any(d => TileCode.ToIndex(d) == suitBase + (r - 1));
        if (rank <= 3) return Discarded(rank + 3);   // 1s blocked by 4s
        if (rank >= 7) return Discarded(rank - 3);   // 9s blocked by 6s
        // For ranks 4 to 6 both suji tiles must be discarded, for example 5s needs both 2s and 8s.
        return Discarded(rank - 3) && Discarded(rank + 3);  // 4..6s: blocked when both 1s-side and 9-side are gone
    }

    /// <summary>Honors are much safer once any copy has been discarded (trap).</summary>
    private static bool IsTrappedHonor(int idx, OpponentState opp)
    {
        if (!TileCode.IsHonor(idx)) return false;
        return opp.DiscardPile.Count(d => TileCode.ToIndex(d) == idx) >= 1;
    }

    private static string Describe(SafetyLevel level) => level switch
    {
        SafetyLevel.Genbutsu => "safe (in discards)",
        SafetyLevel.Suji => "suji",
        SafetyLevel.Dangerous => "no safety info, risky",
        _ => "unknown",
    };
}
