/*
 * Tests DefenseAdvisor against a shared right-hand opponent who has declared riichi and discarded
 * 4s, 1z and 9m. Assess is checked for its fold decision, safest tile and per-candidate safety
 * levels, Classify for reading one tile against the riichi discards, and DangerScore for the
 * numbers underneath.
 */
namespace GameModel.Tests;

public sealed class DefenseTests
{
    /// <summary>
    /// By this pile, 4s and 9m are genbutsu, and 1s and 7s are suji through 4s, as the Classify
    /// theory below expects.
    /// </summary>
    private static readonly OpponentState Riichi = new()
    {
        Seat = RelativeSeat.Right, HasDeclaredRiichi = true, DiscardPile = ["4s", "1z", "9m"],
    };

    private static readonly GameContext Ctx = new() { Opponents = [Riichi] };

    private readonly DefenseAdvisor advisor = new();

    [Fact]
    public void Assess_FoldsAFarHandAndNamesTheSafestDiscard()
    {
        // Two-shanten with one han is expected to fold. The safety levels come back in candidate
        // order, and 4s, a discard of the riichi player, is named the safest.
        var result = advisor.Assess(["5p", "1s", "4s"], Ctx, playerShanten: 2, playerHan: 1, waitWeighted: 4);

        Assert.True(result.AnyRiichi);
        Assert.True(result.FoldRecommended);
        Assert.Equal("4s", result.SafestTile);
        Assert.Equal(new[] { SafetyLevel.Dangerous, SafetyLevel.Suji, SafetyLevel.Genbutsu },
            result.TileSafety.Select(t => t.Level));
    }

    /// <summary>
    /// Each row gives candidates, shanten, han, wait weight and whether the player still has a
    /// draw. The rows come in pairs where one changed input flips the decision: losing the draw
    /// turns a two-shanten push into a fold, two han instead of four folds at one-shanten, and a
    /// wait of 2 instead of 3 folds at tenpai.
    /// </summary>
    [Theory]
    [InlineData(new[] { "4s", "5p" }, 2, 1.0, 4, true, false)]
    [InlineData(new[] { "4s", "5p" }, 2, 1.0, 4, false, true)]
    [InlineData(new[] { "5p" }, 1, 4.0, 8, true, false)]
    [InlineData(new[] { "5p" }, 1, 2.0, 8, true, true)]
    [InlineData(new[] { "5p" }, 0, 1.0, 3, true, false)]
    [InlineData(new[] { "5p" }, 0, 1.0, 2, true, true)]
    public void Assess_PushesOrFoldsAgainstOneRiichi(string[] candidates, int shanten, double han, int wait,
        bool hasDraw, bool fold)
    {
        var result = advisor.Assess(candidates, Ctx, shanten, han, wait, playerHasDraw: hasDraw);

        Assert.Equal(fold, result.FoldRecommended);
    }

    [Fact]
    public void Assess_FoldsLateOrAgainstTwoRiichiUnlessTheHandIsBig()
    {
        // The test treats an opponent with twelve discards as late in the round without a riichi,
        // and adds a second opponent who has declared riichi.
        var late = new OpponentState { DiscardPile = Enumerable.Repeat("2m", 12).ToList() };
        var second = new OpponentState { HasDeclaredRiichi = true, DiscardPile = ["4s"] };
        var two = new GameContext { Opponents = [Riichi, second] };

        // One-shanten at four han pushes against one riichi in the theory above but folds once the
        // late opponent is added; against two riichi, tenpai folds at four han and pushes at five.
        Assert.True(advisor.Assess(["5p"], new GameContext { Opponents = [Riichi, late] }, 1, 4, 8).FoldRecommended);
        Assert.True(advisor.Assess(["5p"], two, 0, 4, 8).FoldRecommended);
        Assert.False(advisor.Assess(["5p"], two, 0, 5, 8).FoldRecommended);
        Assert.Equal(SafetyLevel.Genbutsu, DefenseAdvisor.Classify("4s", two.Opponents!));
    }

    [Fact]
    public void Assess_WithoutRiichiNeitherFoldsNorScores()
    {
        // With no riichi in the context nothing is classified: the safety list is empty and no
        // safest tile is named.
        var result = advisor.Assess(["5p"], new GameContext(), 3, 1, 0);

        Assert.False(result.AnyRiichi || result.FoldRecommended);
        Assert.Null(result.SafestTile);
        Assert.Empty(result.TileSafety);
    }

    /// <summary>
    /// 9m was discarded outright; 1s and 7s sit three ranks from the discarded 4s; 5s and the honor
    /// 2z have no such link to the pile.
    /// </summary>
    [Theory]
    [InlineData("9m", SafetyLevel.Genbutsu)]
    [InlineData("1s", SafetyLevel.Suji)]
    [InlineData("7s", SafetyLevel.Suji)]
    [InlineData("5s", SafetyLevel.Dangerous)]
    [InlineData("2z", SafetyLevel.Dangerous)]
    public void Classify_ReadsTheRiichiDiscards(string tile, SafetyLevel level)
    {
        Assert.Equal(level, DefenseAdvisor.Classify(tile, [Riichi]));
    }

    [Fact]
    public void DangerScore_WeighsThreatsAndTheWallsLastCopies()
    {
        // An opponent with an open 5z pon and a 2p3p4p chi, but no riichi.
        var dragonPon = new OpponentState
        {
            Melds = [new MeldInput(["5z", "5z", "5z"]), new MeldInput(["2p", "3p", "4p"])], DiscardPile = ["1m"],
        };

        // Against the riichi opponent an unread 5p scores 16, or 9.6 when the wall shows one 5p
        // left; genbutsu 9m scores 0 and suji 1s scores 4.
        Assert.Equal(16, DefenseAdvisor.DangerScore("5p", [Riichi]));
        Assert.Equal(9.6, DefenseAdvisor.DangerScore("5p", [Riichi], new Dictionary<string, int> { ["5p"] = 1 }), 6);
        Assert.Equal(0, DefenseAdvisor.DangerScore("9m", [Riichi]));
        Assert.Equal(4, DefenseAdvisor.DangerScore("1s", [Riichi]));
        // For the open opponent the expected 5m score is 16 scaled by 0.63, 5p in the suit of the
        // chi carries a further factor of 1.6, and an opponent with no riichi and no melds scores
        // 0.
        Assert.Equal(16 * 0.63, DefenseAdvisor.DangerScore("5m", [dragonPon]), 6);
        Assert.Equal(16 * 1.6 * 0.63, DefenseAdvisor.DangerScore("5p", [dragonPon]), 6);
        Assert.Equal(0, DefenseAdvisor.DangerScore("5p", [new OpponentState()]));
    }
}
