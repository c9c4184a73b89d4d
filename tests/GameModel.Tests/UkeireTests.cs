/*
 * Tests UkeireCalculator.Acceptance: which draws lower shanten, how many copies the wall holds,
 * that the hand is left unchanged, and that a kind already held four times is skipped.
 */
using static GameModel.Tests.Hands;

namespace GameModel.Tests;

public sealed class UkeireTests
{
    [Fact]
    public void Acceptance_ListsTheDrawsThatLowerShantenWithWallCounts()
    {
        var hand = Parse("2m 3m 4m 5p 6p 7p 3s 4s 6s 6s 7s 8s 9s");
        var before = (int[])hand.ConcealedCounts.Clone();

        // 2s and 5s complete 3s4s. 5s is missing from the wall, so it is listed with 0 and adds
        // nothing, giving a weighted count of 3; the 9m entry is ignored because 9m does not lower
        // shanten.
        var result = new UkeireCalculator().Acceptance(hand, new Dictionary<string, int> { ["2s"] = 3, ["9m"] = 4 });

        Assert.Equal(new[] { new UkeireTile("2s", 3), new UkeireTile("5s", 0) }, result.Tiles);
        Assert.Equal(3, result.WeightedCount);
        Assert.Equal(before, hand.ConcealedCounts);
    }

    [Fact]
    public void Acceptance_SkipsAFifthCopy()
    {
        // The hand is tenpai only on a fifth 2m, which is never tried, so nothing is listed.
        var hand = Parse("2m 2m 2m 2m 5p 6p 7p 3s 4s 5s 7s 8s 9s");

        Assert.True(ShantenCalculator.Calculate(hand).IsTenpai);
        Assert.Empty(new UkeireCalculator().Acceptance(hand, new Dictionary<string, int> { ["2m"] = 4 }).Tiles);
    }
}
