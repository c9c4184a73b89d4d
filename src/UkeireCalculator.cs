namespace GameModel;

/// <summary>One accepting tile: its notation and how many copies the wall still holds.</summary>
public readonly record struct UkeireTile(string Tile, int Remaining);

/// <summary>The tiles whose draw lowers a hand's shanten, and their copies left in the wall.</summary>
public sealed class UkeireResult
{
    public IReadOnlyList<UkeireTile> Tiles { get; init; } = Array.Empty<UkeireTile>();
    public int WeightedCount { get; init; }
}

/// <summary>
/// Acceptance (ukeire): which draws lower the hand's shanten, counted against the remaining wall.
/// </summary>
public sealed class UkeireCalculator
{
    public UkeireResult Acceptance(ParsedHand hand, IReadOnlyDictionary<string, int> wall)
    {
        int shanten = ShantenCalculator.Calculate(hand).Shanten;
        // Each draw is tried in place on the hand's own counts and taken back before the next.
        int[] counts = hand.ConcealedCounts;
        var tiles = new List<UkeireTile>();
        int weighted = 0;
        for (int idx = 0; idx < TileCode.Count; idx++)
        {
            if (counts[idx] >= 4) continue;
            counts[idx]++;
            bool accepts = ShantenCalculator.Calculate(hand).Shanten < shanten;
            counts[idx]--;
            if (!accepts) continue;

            string tile = TileCode.ToNotation(idx);
            int left = wall.TryGetValue(tile, out int n) ? n : 0;
            tiles.Add(new UkeireTile(tile, left));
            weighted += left;
        }
        return new UkeireResult { Tiles = tiles, WeightedCount = weighted };
    }
}
