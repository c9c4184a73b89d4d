namespace GameModel.Tests;

/// <summary>Builds hands from space-separated tile codes, as a caller would.</summary>
internal static class Hands
{
    public static ParsedHand Parse(string tiles, params MeldInput[] melds) =>
        ParsedHand.FromNotations(tiles.Split(' ', StringSplitOptions.RemoveEmptyEntries), melds);

    public static MeldInput Meld(string tiles) => new(tiles.Split(' '));
}
