namespace GameModel;

/// <summary>One opponent at the table — exactly one, left-hand or right-hand.</summary>
public sealed class OpponentState
{
    /// <summary>
    /// Opponent seats are given relative to the player, so RelativeSeat.Left is the seat from which
    /// chi is allowed.
    /// </summary>
    public RelativeSeat Seat { get; set; }
    public bool HasDeclaredRiichi { get; set; }
    /// <summary>
    /// The opponent's open melds, for revealed-hand danger. Null means unknown and is treated
    /// like a meld-free hand.
    /// </summary>
    public IReadOnlyList<MeldInput>? Melds { get; set; }

    /// <summary>Ordered discards as they were made — used for genbutsu / suji analysis.</summary>
    public IReadOnlyList<string> DiscardPile { get; set; } = [];
}

public sealed class GameContext
{
    public IReadOnlyList<string>? DoraIndicators { get; set; }
    /// <summary>
    /// The winds use 1z to 4z notation, and IsDealer depends on 1z exactly, so any other spelling
    /// of East reads as not the dealer.
    /// </summary>
    public string? SeatWind { get; set; }   // 1z..4z
    public string? RoundWind { get; set; }

    public bool IsDealer => SeatWind == "1z";

    /// <summary>
    /// Null means no opponent data. The advisors then treat it as no riichi and no late opponent.
    /// </summary>
    public IReadOnlyList<OpponentState>? Opponents { get; set; }

    /// <summary>Wall tiles still drawable. Null when unknown.</summary>
    public int? TilesLeftInWall { get; set; }

    /// <summary>The player's score in points. Null when unknown.</summary>
    public int? PlayerScore { get; set; }

    /// <summary>
    /// Kuitan: whether open hands may score all-simples. On by default.
    /// </summary>
    public bool KuitanEnabled { get; set; } = true;

    /// <summary>True if any opponent has declared riichi.</summary>
    public bool AnyOpponentRiichi =>
        Opponents is { } opps && opps.Any(o => o.HasDeclaredRiichi);
}
