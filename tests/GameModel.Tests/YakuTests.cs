/*
 * Tests the yaku checks of HandValueEstimator: whether a ron, a tsumo, or any winning tile at
 * tenpai gives a yaku, with and without riichi and open tanyao, and whether a hand still has a way
 * to reach one. Two tests confirm that a check leaves the hand's counts as they were.
 */
using static GameModel.Tests.Hands;

namespace GameModel.Tests;

public sealed class YakuTests
{
    private readonly HandValueEstimator estimator = new();

    /// <summary>
    /// Seat wind is 2z in every row. A 6s7s wait with a 9m pair, winning on 5s or 8s, is expected
    /// to give pinfu; an 8s9s edge wait on 7s, a 6s8s closed wait on 7s, and a 2z seat-wind pair
    /// are expected to give no yaku.
    /// </summary>
    [Theory]
    [InlineData("2m 3m 4m 5p 6p 7p 2s 3s 4s 6s 7s 9m 9m", "5s", true)]
    [InlineData("2m 3m 4m 5p 6p 7p 2s 3s 4s 6s 7s 9m 9m", "8s", true)]
    [InlineData("2m 3m 4m 5p 6p 7p 2s 3s 4s 8s 9s 9m 9m", "7s", false)]
    [InlineData("2m 3m 4m 5p 6p 7p 2s 3s 4s 6s 8s 9m 9m", "7s", false)]
    [InlineData("2m 3m 4m 5p 6p 7p 2s 3s 4s 6s 7s 2z 2z", "5s", false)]
    public void HasYakuOnRon_PinfuOnlyOnATwoSidedWaitWithAPlainPair(string tiles, string winner, bool yaku)
    {
        var hand = Parse(tiles);
        var before = (int[])hand.ConcealedCounts.Clone();

        Assert.Equal(yaku, estimator.HasYakuOnRon(hand, winner, new GameContext { SeatWind = "2z" }));
        Assert.Equal(before, hand.ConcealedCounts);
    }

    [Fact]
    public void HasYakuOnTsumo_ClosedAlwaysOpenNeedsAYaku()
    {
        var ctx = new GameContext();

        // The closed hand is expected to have a yaku on tsumo, the hand with an open chi is not,
        // and the hand with an open 7z pon is.
        Assert.True(estimator.HasYakuOnTsumo(Parse("1m 2m 3m 5p 6p 7p 1s 1s 9s 9s 9s 4z 4z 4z"), ctx));
        Assert.False(estimator.HasYakuOnTsumo(Parse("1m 2m 3m 5p 6p 7p 1s 1s 9s 9s 9s", Meld("6s 7s 8s")), ctx));
        Assert.True(estimator.HasYakuOnTsumo(Parse("1m 2m 3m 5p 6p 7p 1s 1s 9s 9s 9s", Meld("7z 7z 7z")), ctx));
    }

    [Fact]
    public void TenpaiChecks_FindAYakuAmongTheWinningTilesAndLeaveTheHand()
    {
        // The closed hand with no yaku of its own still counts for HasYakuAtTenpai, through
        // riichi, but not for HasNonRiichiYakuAtTenpai. The two open hands differ only by 2m
        // versus 1m, which decides tanyao, and turning KuitanEnabled off removes it from the open
        // hand.
        var closedNoYaku = Parse("1m 2m 3m 5p 6p 7p 1s 2s 3s 9s 9s 4z 4z");
        var closedTanyao = Parse("2m 3m 4m 5p 6p 7p 2s 3s 4s 6s 7s 5m 5m");
        var openTanyao = Parse("2m 3m 4m 5p 6p 7p 6s 7s 5m 5m", Meld("2s 3s 4s"));
        var openNoYaku = Parse("1m 2m 3m 5p 6p 7p 6s 7s 5m 5m", Meld("2s 3s 4s"));
        var before = (int[])openTanyao.ConcealedCounts.Clone();
        var ctx = new GameContext();

        Assert.True(estimator.HasYakuAtTenpai(closedNoYaku, ctx));
        Assert.False(estimator.HasNonRiichiYakuAtTenpai(closedNoYaku, ctx));
        Assert.True(estimator.HasNonRiichiYakuAtTenpai(closedTanyao, ctx));
        Assert.True(estimator.HasYakuAtTenpai(openTanyao, ctx));
        Assert.False(estimator.HasYakuAtTenpai(openNoYaku, ctx));
        Assert.False(estimator.HasYakuAtTenpai(openTanyao, new GameContext { KuitanEnabled = false }));
        Assert.Equal(before, openTanyao.ConcealedCounts);
    }

    [Fact]
    public void HasYakuPotential_ReadsTanyaoFlushAndValuePairs()
    {
        // The 3z pair is expected to count only once RoundWind is 3z. The closed all-simples hand
        // keeps tanyao potential with kuitan off, and the hand of manzu with a 1z pair is read as
        // heading for a flush.
        var simples = Parse("2m 3m 4m 5p 6p 7p 6s 7s 5m 5m", Meld("2s 3s 4s"));
        var windPair = Parse("1m 2m 3m 5p 6p 7p 6s 7s 3z 3z", Meld("2s 3s 4s"));

        Assert.True(estimator.HasYakuPotential(simples, new GameContext()));
        Assert.False(estimator.HasYakuPotential(simples, new GameContext { KuitanEnabled = false }));
        Assert.True(estimator.HasYakuPotential(Parse("2m 3m 4m 5p 6p 7p 6s 7s 5m 5m 2s 3s 4s"), new GameContext { KuitanEnabled = false }));
        Assert.True(estimator.HasYakuPotential(Parse("1m 2m 3m 4m 6m 7m 9m 9m 1z 1z", Meld("2m 3m 4m")), new GameContext()));
        Assert.False(estimator.HasYakuPotential(windPair, new GameContext()));
        Assert.True(estimator.HasYakuPotential(windPair, new GameContext { RoundWind = "3z" }));
    }
}
