namespace GameModel;

/// <summary>
/// An estimate of a hand's value: dora count, han, score, whether it has a yaku at tenpai,
/// and the yaku it holds.
/// </summary>
public readonly struct HandValueEstimate
{
    /// <summary>
    /// DoraCount is the only integer count here, while the han values are doubles, which leaves
    /// room for fractional estimates.
    /// </summary>
    public int DoraCount { get; }
    public double EstimatedHan { get; }
    public double PushHan { get; }
    public int ScoreEstimate { get; }
    public bool HasYakuAtTenpai { get; }
    public IReadOnlyList<YakuName> Yaku { get; }
    public string Summary { get; }

    /// <summary>
    /// The yaku list is stored as given, not copied, so whatever the caller passes in is what the
    /// estimate holds.
    /// </summary>
    public HandValueEstimate(int doraCount, double estimatedHan, double pushHan, int scoreEstimate,
        bool hasYakuAtTenpai, IReadOnlyList<YakuName> yaku, string summary)
    {
        DoraCount = doraCount;
        EstimatedHan = estimatedHan;
        PushHan = pushHan;
        ScoreEstimate = scoreEstimate;
        HasYakuAtTenpai = hasYakuAtTenpai;
        Yaku = yaku;
        Summary = summary;
    }
}
