/*
 * Tests how ParsedHand, Meld and MeldInput read tile codes: counts and red fives, meld kinds that
 * are given or inferred, which shapes form a legal meld, and how a malformed meld is repaired or
 * rejected.
 */
using static GameModel.Tests.Hands;

namespace GameModel.Tests;

public sealed class HandTests
{
    [Fact]
    public void FromNotations_CountsTilesMeldsAndRedFives()
    {
        // 0m and 0s are red fives. They count as ordinary fives in the counts and indices, each
        // adds to AkaCount, and the open pon makes the hand not closed.
        var hand = Parse("0m 5m 1p 2p 3p 7s 8s 9s 1z 1z", Meld("0s 5s 5s"));

        Assert.Equal(2, hand.ConcealedCounts[TileCode.ToIndex("5m")]);
        Assert.Equal(10, hand.ConcealedTileCount);
        // Ten concealed tiles plus the three in the meld give a logical count of 13.
        Assert.Equal(13, hand.LogicalTileCount);
        Assert.Equal(2, hand.AkaCount);
        Assert.False(hand.IsClosed);
        Assert.Equal(MeldKind.Pon, hand.Melds[0].Kind);
        // Index 22 is the plain 5s, since s tiles start at 18.
        Assert.Equal(new[] { 22, 22, 22 }, hand.Melds[0].TileIndices);
    }

    [Fact]
    public void FromInput_KeepsGivenKindAndSortsTiles()
    {
        // An explicit ClosedKan is kept and leaves the hand closed, while an unordered chi comes
        // back with its indices sorted.
        var kan = Meld.FromInput(new MeldInput(["9m", "9m", "9m", "9m"], MeldKind.ClosedKan));
        var chi = Meld.FromInput(Meld("3p 1p 2p"));

        Assert.True(kan.IsConcealed && kan.IsKan);
        Assert.Equal(MeldKind.Chi, chi.Kind);
        Assert.Equal(new[] { 9, 10, 11 }, chi.TileIndices);
        Assert.True(Parse("1m 1m", new MeldInput(["9m", "9m", "9m", "9m"], MeldKind.ClosedKan)).IsClosed);
    }

    [Theory]
    [InlineData("7m 7m 7m 7m", MeldKind.OpenKan)]
    [InlineData("7m 7m 7m", MeldKind.Pon)]
    [InlineData("7m 8m 9m", MeldKind.Chi)]
    public void InferKindFromTiles_ReadsKindFromShape(string tiles, MeldKind kind)
    {
        Assert.Equal(kind, MeldInput.InferKindFromTiles(tiles.Split(' ')));
    }

    [Theory]
    [InlineData("3s 1s 2s", true)]
    [InlineData("1z 1z 1z", true)]
    [InlineData("8m 9m 1p", false)]
    [InlineData("1z 2z 3z", false)]
    [InlineData("1s 2s 4s", false)]
    [InlineData("1s 2s 3s 4s", false)]
    public void IsLegalShape_AcceptsTripletsQuadsAndRunsWithinASuit(string tiles, bool legal)
    {
        // A run must be three consecutive ranks in one suit: 8m 9m 1p crosses suits, honors never
        // form runs, and four tiles in sequence are not a meld.
        Assert.Equal(legal, MeldInput.IsLegalShape(tiles.Split(' ')));
    }

    [Fact]
    public void TryRepair_MakesClosedKanDropsStrayTileOrGivesUp()
    {
        // Two copies of one five, red or plain, are filled out to a closed kan with the red copy
        // first; a stray 9m is dropped from a run; tiles with no usable shape give null.
        var kan = MeldInput.TryRepair(["0p", "5p"])!;
        Assert.Equal(MeldKind.ClosedKan, kan.Kind);
        Assert.Equal(new[] { "0p", "5p", "5p", "5p" }, kan.Tiles);

        var dropped = MeldInput.TryRepair(["4s", "9m", "5s", "6s"])!;
        Assert.Equal(new[] { "4s", "5s", "6s" }, dropped.Tiles);

        Assert.Null(MeldInput.TryRepair(["1m", "5p", "9s"]));
        Assert.Null(MeldInput.TryRepair(["1m", "2m"]));
    }
}
