namespace GameModel;

/// <summary>An opponent's seat as seen from the player: left-hand or right-hand.</summary>
public enum RelativeSeat
{
    Left,
    Right,
}

/// <summary>The kind of a meld.</summary>
public enum MeldKind
{
    Chi,
    Pon,
    OpenKan,
    ClosedKan,
    AddedKan,
}

/// <summary>The yaku the hand value estimator knows.</summary>
public enum YakuName
{
    Tanyao,
    Yakuhai,
    Honitsu,
    Chinitsu,
    Toitoi,
    Chiitoitsu,
    Sanshoku,
    Ittsuu,
    Pinfu,
    Iipeiko,
    Riichi,
}

/// <summary>The winning forms a shanten count is taken over; every form that ties is set.</summary>
[Flags]
public enum HandForm
{
    None = 0,
    Standard = 1,
    Chiitoitsu = 2,
    Kokushi = 4,
}

/// <summary>How safe a discard is against the riichi opponents.</summary>
public enum SafetyLevel
{
    Unknown,
    Genbutsu,
    Suji,
    Dangerous,
}

/// <summary>What to do with a discard that may be called.</summary>
public enum CallRecommendation
{
    Pass,
    Pon,
    Chi,
    Kan,
}

/// <summary>What the advisor could work out for a moment.</summary>
[Flags]
public enum AdvisorCapabilities
{
    None = 0,
}
