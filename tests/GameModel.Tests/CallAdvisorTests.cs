/*
 * Tests CallAdvisor.Evaluate by offering a single discard to thirteen-tile concealed hands, then
 * checking the recommendation, the CanChi, CanPon and CanKan flags, the reasoning text and the
 * shanten with and without the call. A helper parses the hand, wraps the discard and seat in a
 * CallOpportunity, and fills in defaults for the context, fold flag, wall and the player's own
 * discards.
 */
using static GameModel.Tests.Hands;

namespace GameModel.Tests;

public sealed class CallAdvisorTests
{
    private readonly CallAdvisor advisor = new();

    /// <summary>
    /// Anything a case leaves out becomes a fresh GameContext, or null for the wall and discards,
    /// so each test passes only the inputs its case depends on.
    /// </summary>
    private CallSuggestion Evaluate(string tiles, string discard, RelativeSeat from, GameContext? ctx = null,
        bool fold = false, IReadOnlyDictionary<string, int>? wall = null, IReadOnlyList<string>? discards = null) =>
        advisor.Evaluate(Parse(tiles), new CallOpportunity { DiscardedTile = discard, FromSeat = from },
            ctx ?? new GameContext(), fold, wall, discards);

    [Fact]
    public void Evaluate_RecommendsAChiFromTheLeftThatReachesTenpai()
    {
        var hand = Parse("2m 3m 4m 5p 6p 7p 3s 4s 6s 6s 8s 8s 2p");
        // The counts are cloned before the call so the last assertion can show that Evaluate hands
        // the hand's own array back unchanged.
        var before = (int[])hand.ConcealedCounts.Clone();

        var call = advisor.Evaluate(hand, new CallOpportunity { DiscardedTile = "5s", FromSeat = RelativeSeat.Left },
            new GameContext());

        // Taking 5s with 3s4s completes the run 3s4s5s, and the test expects this to take the hand
        // from one-shanten to tenpai.
        Assert.Equal(CallRecommendation.Chi, call.Recommendation);
        Assert.True(call.CanChi);
        Assert.Equal("3s4s", call.ChiTiles);
        Assert.Equal(0, call.ShantenIfCalled);
        Assert.Equal(1, call.ShantenIfPass);
        Assert.Equal(before, hand.ConcealedCounts);
    }

    [Fact]
    public void Evaluate_NoChiFromTheRight()
    {
        // Same hand and tile as the chi test, but from the right seat, so no chi is allowed; the
        // hand has no 5s either, so no pon is possible and the fixed nothing-callable reasoning
        // comes back.
        var call = Evaluate("2m 3m 4m 5p 6p 7p 3s 4s 6s 6s 8s 8s 2p", "5s", RelativeSeat.Right);

        Assert.False(call.CanChi);
        Assert.Equal(CallRecommendation.Pass, call.Recommendation);
        Assert.Equal("Nothing callable from this tile.", call.Reasoning);
    }

    [Fact]
    public void Evaluate_YakuhaiPonIsNeverTooEarly()
    {
        const string hand = "1m 2m 4m 5p 7p 9p 1s 3s 5s 9s 2z 2z 5z";

        // The same scattered shape is used with a 5z pair, with a 2z pair that is the seat wind,
        // and with a 2z pair when no seat wind is set. The test expects the first two pons to be
        // taken despite the early stage, and the third passed because it would leave no yaku.
        var dragon = Evaluate("1m 2m 4m 5p 7p 9p 1s 3s 5s 9s 5z 5z 2z", "5z", RelativeSeat.Right);
        var seatWind = Evaluate(hand, "2z", RelativeSeat.Right, new GameContext { SeatWind = "2z" });
        var plainWind = Evaluate(hand, "2z", RelativeSeat.Right);

        Assert.Equal(CallRecommendation.Pon, dragon.Recommendation);
        Assert.EndsWith("with a yakuhai triplet.", dragon.Reasoning);
        Assert.Equal(CallRecommendation.Pon, seatWind.Recommendation);
        Assert.Equal(CallRecommendation.Pass, plainWind.Recommendation);
        Assert.True(plainWind.WouldLoseOnlyYaku);
    }

    [Fact]
    public void Evaluate_PassesAPonThatLeavesNoYaku()
    {
        // The 2z pon would reach tenpai (ShantenIfCalled is 0), yet the test expects a pass
        // because the open hand would be left without a yaku.
        var call = Evaluate("1m 2m 3m 5p 6p 7p 9s 9s 1z 1z 2z 2z 3z", "2z", RelativeSeat.Right);

        Assert.Equal(CallRecommendation.Pass, call.Recommendation);
        Assert.True(call.WouldLoseOnlyYaku);
        Assert.Equal(0, call.ShantenIfCalled);
    }

    [Fact]
    public void Evaluate_PassesACallThatOnlyReachesFuritenTenpai()
    {
        const string hand = "2m 3m 4m 5p 6p 7p 3s 4s 6s 6s 7s 7s 8s";

        // The test expects the 6s pon to be passed, with furiten in the reasoning, when 2s is
        // among the player's discards, and to be taken when only 9m is.
        var furiten = Evaluate(hand, "6s", RelativeSeat.Right, discards: ["2s"]);
        var clean = Evaluate(hand, "6s", RelativeSeat.Right, discards: ["9m"]);

        Assert.Equal(CallRecommendation.Pass, furiten.Recommendation);
        Assert.Contains("furiten", furiten.Reasoning);
        Assert.Equal(CallRecommendation.Pon, clean.Recommendation);
    }

    [Fact]
    public void Evaluate_PassesWhenTooEarlyFoldingOrNotImproving()
    {
        // Three passes for three reasons: a 6s pon that is too early for a scattered hand, a 5z
        // pon declined because fold is set even though CanPon holds, and a 5z kan from a concealed
        // triplet that does not improve the hand.
        var early = Evaluate("2m 3m 5m 5p 7p 3s 4s 6s 6s 8s 8m 4p 4p", "6s", RelativeSeat.Right);
        var fold = Evaluate("1m 2m 4m 5p 7p 9p 1s 3s 5s 9s 5z 5z 2z", "5z", RelativeSeat.Right, fold: true);
        var flat = Evaluate("1m 2m 3m 5p 6p 7p 1s 2s 3s 5z 5z 5z 9s", "5z", RelativeSeat.Right);

        Assert.Equal(CallRecommendation.Pass, early.Recommendation);
        Assert.Contains("too early to open", early.Reasoning);
        Assert.Equal(CallRecommendation.Pass, fold.Recommendation);
        Assert.True(fold.CanPon);
        Assert.Contains("fold", fold.Reasoning);
        Assert.True(flat.CanKan);
        Assert.Equal(CallRecommendation.Pass, flat.Recommendation);
        Assert.StartsWith("Calling does not improve", flat.Reasoning);
    }

    [Fact]
    public void Evaluate_BreaksATieByWallAcceptance()
    {
        const string hand = "3m 4m 6m 7m 2p 3p 4p 6p 7p 8p 5s 6s 7s";

        // Both 3m4m and 6m7m make a run with 5m. With no wall the test expects 3m4m; when the wall
        // reports three 4m left it expects 6m7m, so the wall's remaining copies decide the tie.
        var noWall = Evaluate(hand, "5m", RelativeSeat.Left);
        var fourMLeft = Evaluate(hand, "5m", RelativeSeat.Left, wall: new Dictionary<string, int> { ["4m"] = 3 });

        Assert.Equal("3m4m", noWall.ChiTiles);
        Assert.Equal("6m7m", fourMLeft.ChiTiles);
        Assert.Equal(CallRecommendation.Chi, fourMLeft.Recommendation);
    }
}
