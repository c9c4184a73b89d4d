/*
 * Maps two-character tile notation to indices 0..33 and back: characters 0..8, dots 9..17, bamboo
 * 18..26 and honors 27..33, each in rank order. Rank and suit helpers derive from division by 9,
 * which also places honors at ranks 1..7.
 */
using System;

namespace GameModel;

/// <summary>
/// Tile indexing. Shorthand notation: '0' = red five, counted as a five;
/// suit after the digit: m = characters, p = dots,
/// s = bamboo, z = honors (1..7 = east south west north white green red).
/// </summary>
public static class TileCode
{
    public const int Count = 34;
    /// <summary>
    /// Holds ranks 1 and 9 of each number suit plus all seven honor indices, giving 13 entries.
    /// </summary>
    public static readonly int[] TerminalsAndHonors = { 0, 8, 9, 17, 18, 26, 27, 28, 29, 30, 31, 32, 33 };

    private static int SuitBase(char suit) => suit switch
    {
        'm' => 0,
        'p' => 9,
        's' => 18,
        'z' => 27,
        _ => throw new ArgumentException($"Unknown suit '{suit}'")
    };

    /// <summary>
    /// Only the leading digit is checked, so the suit letter is not validated here.
    /// </summary>
    public static bool IsAka(string notation) => notation.Length == 2 && notation[0] == '0';

    public static int ToIndex(string notation)
    {
        if (notation == null || notation.Length != 2)
            throw new ArgumentException("Invalid tile notation '" + notation + "'");

        int number = notation[0] - '0';
        if (number < 0 || number > 9)
            throw new ArgumentException("Invalid tile number in '" + notation + "'");
        // Converts red five to five, so "0p" gives index 9+4 = 13.
        if (number == 0)
            number = 5;

        char suit = notation[1];
        // && binds tighter than ||. An unknown suit letter passes the 1..9 range and is then
        // rejected by SuitBase.
        if (suit == 'z'  && (number < 1 || number > 7) ||
            suit != 'z'  && (number < 1 || number > 9))
            throw new ArgumentException("Invalid " + (suit == 'z' ? "honor" : "number") + " tile '" + notation + "'");

        return SuitBase(suit) + (number - 1);
    }

    public static string ToNotation(int index)
    {
        if (index < 0 || index >= Count)
            throw new ArgumentOutOfRangeException(nameof(index));

        // Index 33 gives suit 3 and rank 7, that is "7z". A red five comes back as a plain "5"
        // code, because indices carry no red marker.
        int suit = index / 9;
        int rank = index % 9 + 1;
        char suitChar = (suit == 0 ? 'm' : suit == 1 ? 'p' : suit == 2 ? 's' : 'z');
        return $"{rank}{suitChar}";
    }

    public static int SuitOf(int index) => index / 9;
    public static int RankOf(int index) => index % 9 + 1;
    public static bool IsHonor(int index) => index >= 27;
    public static bool IsNumberSuit(int index) => index < 27;
    public static bool IsTerminal(int index) => !IsHonor(index) && (RankOf(index) == 1 || RankOf(index) == 9);
    public static bool IsTerminalOrHonor(int index) => IsHonor(index) || IsTerminal(index);
}
