/*
 * Tests TileCode's mapping between two-character codes and indices 0 to 33, its errors on bad
 * input, and the display text from TileNames.
 */
namespace GameModel.Tests;

public sealed class TileTests
{
    [Fact]
    public void TileCodes_MapBetweenNotationAndIndex()
    {
        // Red 0p shares index 13 with 5p and is told apart only by IsAka; suits are numbered from
        // 0 and ranks from 1.
        Assert.Equal(13, TileCode.ToIndex("5p"));
        Assert.Equal(13, TileCode.ToIndex("0p"));
        Assert.True(TileCode.IsAka("0p"));
        Assert.False(TileCode.IsAka("5p"));
        Assert.Equal("5p", TileCode.ToNotation(13));
        Assert.Equal("7z", TileCode.ToNotation(33));
        Assert.Equal(2, TileCode.SuitOf(TileCode.ToIndex("9s")));
        Assert.Equal(9, TileCode.RankOf(TileCode.ToIndex("9s")));
        Assert.True(TileCode.IsTerminalOrHonor(TileCode.ToIndex("1m")));
        Assert.True(TileCode.IsTerminalOrHonor(TileCode.ToIndex("4z")));
        Assert.False(TileCode.IsTerminalOrHonor(TileCode.ToIndex("2m")));
    }

    /// <summary>
    /// A bad suit letter, an honor rank above 7, an empty string, null, and a non-digit rank are
    /// each expected to throw ArgumentException.
    /// </summary>
    [Theory]
    [InlineData("8z")]
    [InlineData("5x")]
    [InlineData("")]
    [InlineData(null)]
    [InlineData("/m")]
    public void ToIndex_BadCode_Throws(string? code)
    {
        Assert.Throws<ArgumentException>(() => TileCode.ToIndex(code!));
    }

    [Fact]
    public void ToNotation_OutOfRange_Throws()
    {
        // 34 is one past the last index.
        Assert.Throws<ArgumentOutOfRangeException>(() => TileCode.ToNotation(34));
    }

    [Fact]
    public void DisplayNames_NameTilesAndJoinAdjacentCodes()
    {
        Assert.Equal("Red Dots 5", TileNames.ToDisplay("0p"));
        Assert.Equal("Red Dragon", TileNames.ToDisplay("7z"));
        Assert.Equal("Characters 5", TileNames.ToDisplay("5m"));
        // Adjacent codes are split apart and joined with a comma, while other text such as the x
        // is kept in place.
        Assert.Equal("Characters 5, Red Dots 5 xEast", TileNames.Humanize("5m0p x1z"));
    }

    /// <summary>
    /// Unknown codes, including full names, come back unchanged rather than throwing.
    /// </summary>
    [Theory]
    [InlineData("8z")]
    [InlineData("5x")]
    [InlineData("East")]
    public void ToDisplay_UnknownCode_ComesBackUnchanged(string code)
    {
        Assert.Equal(code, TileNames.ToDisplay(code));
    }
}
