/*
 * Tests HandValueEstimator on dora from indicators and red fives, on its han, score estimate and
 * summary text, and on the warning for a yakuless open tenpai.
 */
using static GameModel.Tests.Hands;

namespace GameModel.Tests;

public sealed class HandValueTests
{
    private readonly HandValueEstimator estimator = new();

    [Fact]
    public void Estimate_CountsTheDoraTheIndicatorNames()
    {
        // A complete closed hand with a 5z triplet; with seat wind 2z, Yakuhai is the only yaku
        // found.
        var hand = Parse("2m 3m 4m 5p 6p 7p 3s 4s 5s 6s 6s 5z 5z 5z");

        // Indicator 4m names 5m, which the hand lacks; indicator 5s names 6s, and the hand holds
        // two, giving dora 2 and raising 2.5 han to 4.5.
        var none = estimator.Estimate(hand, new GameContext { DoraIndicators = ["4m"], SeatWind = "2z" });
        var two = estimator.Estimate(hand, new GameContext { DoraIndicators = ["5s"], SeatWind = "2z" });

        Assert.Equal(0, none.DoraCount);
        Assert.Equal(new[] { YakuName.Yakuhai }, none.Yaku);
        Assert.Equal(2.5, none.EstimatedHan);
        Assert.Equal(2000, none.ScoreEstimate);
        Assert.Equal("closed, Yakuhai", none.Summary);
        Assert.Equal(2, two.DoraCount);
        Assert.Equal(4.5, two.EstimatedHan);
        Assert.Equal("closed, Yakuhai, dora 2", two.Summary);
    }

    /// <summary>
    /// The next tile wraps within its group: 9 goes back to 1, the winds cycle 1z to 4z, and the
    /// dragons cycle 5z to 7z on their own.
    /// </summary>
    [Theory]
    [InlineData("3p", "4p")]
    [InlineData("9m", "1m")]
    [InlineData("4z", "1z")]
    [InlineData("3z", "4z")]
    [InlineData("7z", "5z")]
    [InlineData("5z", "6z")]
    public void DoraFromIndicator_NamesTheNextTile(string indicator, string dora)
    {
        Assert.Equal(dora, TileCode.ToNotation(HandValueEstimator.DoraFromIndicator(TileCode.ToIndex(indicator))));
    }

    [Fact]
    public void Estimate_AddsRedFivesAndScoresTheDealerHigher()
    {
        // 0p adds one dora over the hand above; the test expects the dealer, seat wind 1z, to
        // score 5800 and any other seat 3900.
        var hand = Parse("2m 3m 4m 0p 6p 7p 3s 4s 5s 6s 6s 5z 5z 5z");

        var dealer = estimator.Estimate(hand, new GameContext { SeatWind = "1z" });
        var other = estimator.Estimate(hand, new GameContext { SeatWind = "2z" });

        Assert.Equal(1, dealer.DoraCount);
        Assert.Equal(5800, dealer.ScoreEstimate);
        Assert.Equal(3900, other.ScoreEstimate);
    }

    [Fact]
    public void Estimate_WarnsOfAYakulessOpenTenpai()
    {
        // An open tenpai with a chi but no yaku in a default context gives a score of 0 and the
        // summary NO YAKU.
        var hand = Parse("2m 3m 4m 5p 6p 7p 1s 1s 9s 9s", Meld("6s 7s 8s"));

        var estimate = estimator.Estimate(hand, new GameContext());

        Assert.False(estimate.HasYakuAtTenpai);
        Assert.Equal(0, estimate.ScoreEstimate);
        Assert.Equal("NO YAKU", estimate.Summary);
    }
}
