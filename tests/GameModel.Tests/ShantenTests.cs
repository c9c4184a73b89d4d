/*
 * Tests ShantenCalculator: overall shanten and every winning form tied for best, the seven-pairs
 * and thirteen-orphans counts on their own, a randomized check of the standard count against a
 * reference, the best discard from fourteen tiles, and furiten.
 */
using static GameModel.Tests.Hands;

namespace GameModel.Tests;

public sealed class ShantenTests
{
    [Fact]
    public void Calculate_GivesShantenAndBestForm()
    {
        var result = ShantenCalculator.Calculate(Parse("2m 3m 4m 5p 6p 7p 3s 4s 7s 7s 8s 5z 5z"));

        Assert.Equal(1, result.Shanten);
        Assert.Equal(HandForm.Standard, result.BestForm);
        // A fourteen-tile hand of four sets and a pair counts as complete.
        Assert.True(ShantenCalculator.Calculate(Parse("2m 3m 4m 5p 6p 7p 3s 4s 5s 7s 7s 5z 5z 5z")).IsComplete);
    }

    /// <summary>
    /// The first hand is tenpai as both a standard hand and seven pairs, so both flags are set; the
    /// second is tenpai only for thirteen orphans and the third only for seven pairs.
    /// </summary>
    [Theory]
    [InlineData("1m 1m 2m 2m 3m 3m 4p 4p 5p 5p 6p 6s 6s", HandForm.Standard | HandForm.Chiitoitsu)]
    [InlineData("1m 9m 1p 9p 1s 9s 1z 2z 3z 4z 5z 6z 6z", HandForm.Kokushi)]
    [InlineData("1m 1m 3m 3m 5p 5p 7p 7p 9s 9s 2z 2z 4z", HandForm.Chiitoitsu)]
    public void Calculate_FlagsEveryFormThatReachesTenpai(string tiles, HandForm form)
    {
        var result = ShantenCalculator.Calculate(Parse(tiles));

        Assert.True(result.IsTenpai);
        Assert.Equal(form, result.BestForm);
    }

    [Fact]
    public void SevenPairsAndOrphans_AreUnreachableWithMelds()
    {
        // With one meld, both special forms are expected to report more than 13, so they never win
        // the comparison.
        var hand = Parse("1m 1m 3m 3m 5p 5p 7p 7p 9s 9s", Meld("2z 2z 2z"));

        Assert.Equal(HandForm.Standard, ShantenCalculator.Calculate(hand).BestForm);
        Assert.True(ShantenCalculator.ChiitoitsuShanten(hand.ConcealedCounts, 1) > 13);
        Assert.True(ShantenCalculator.KokushiShanten(hand.ConcealedCounts, 1) > 13);
    }

    [Fact]
    public void ChiitoitsuShanten_ChargesForMissingKinds()
    {
        // Thirteen tiles over only four kinds give three pairs; the test expects 6 rather than the
        // 3 that counting pairs alone would give, because seven pairs need seven different kinds.
        var quads = Parse("1m 1m 1m 1m 2m 2m 2m 2m 3m 3m 3m 3m 4m");

        Assert.Equal(6, ShantenCalculator.ChiitoitsuShanten(quads.ConcealedCounts, 0));
    }

    [Fact]
    public void StandardShanten_AgreesWithReference()
    {
        // The fixed seed makes failures reproducible. Meld count cycles from 0 to 3; even runs
        // draw from all 34 kinds and odd runs from the first 12; the tile count is 13 minus three
        // per meld, plus one when n % 3 is 2. No kind goes past four copies.
        var rng = new Random(7);
        for (int n = 0; n < 3000; n++)
        {
            int melds = n % 4;
            var counts = new int[34];
            int span = n % 2 == 0 ? 34 : 12;
            for (int i = 0; i < 13 - 3 * melds + n % 3 / 2; i++)
            {
                int t;
                do t = rng.Next(span); while (counts[t] == 4);
                counts[t]++;
            }
            Assert.Equal(ShantenCalculator.StandardShantenReference(counts, melds),
                ShantenCalculator.StandardShanten(counts, melds));
        }
    }

    [Fact]
    public void BestDiscardShanten_FindsTheDiscardThatKeepsTenpai()
    {
        var hand = Parse("2m 3m 4m 5p 6p 7p 3s 4s 7s 7s 9s 5z 5z 5z");
        var before = (int[])hand.ConcealedCounts.Clone();

        // Discarding 9s from these fourteen tiles leaves 3s4s waiting beside a 7s pair, so the
        // best result is tenpai, 0.
        Assert.Equal(0, ShantenCalculator.BestDiscardShanten(hand));
        Assert.Equal(before, hand.ConcealedCounts);
    }

    [Fact]
    public void IsFuritenWait_WhenAWinningTileWasDiscarded()
    {
        // The hand waits on 2s or 5s with 3s4s, so a discarded 5s makes it furiten while 1m and 4s
        // do not.
        var tenpai = Parse("2m 3m 4m 5p 6p 7p 3s 4s 7s 7s 5z 5z 5z");

        Assert.True(ShantenCalculator.IsFuritenWait(tenpai, ["1m", "5s"]));
        Assert.False(ShantenCalculator.IsFuritenWait(tenpai, ["1m", "4s"]));
        Assert.False(ShantenCalculator.IsFuritenWait(tenpai, []));
    }
}
