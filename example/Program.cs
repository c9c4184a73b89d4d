using GameModel;

// Reads a hand as two-character tile codes and prints its shanten and estimated value.
try
{
    var hand = ParsedHand.FromNotations(args);
    var shanten = ShantenCalculator.Calculate(hand);
    var value = new HandValueEstimator().Estimate(hand, new GameContext());

    Console.WriteLine("Hand: " + TileNames.Humanize(string.Concat(args)));
    Console.WriteLine($"Shanten: {shanten.Shanten} ({shanten.BestForm})");
    Console.WriteLine($"Value: {value.Summary}; about {value.ScoreEstimate} points");
    return 0;
}
catch (ArgumentException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
