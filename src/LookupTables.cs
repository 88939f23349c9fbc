using System.Collections.Generic;

internal static class ErrorMessages
{
    private static readonly Dictionary<int, string> Strings = new()
    {
        [11530] = "value",
        [11566] = "Character is not in the alphabet: ",
        [11597] = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567",
    };

    public static string xsr(int id) => Strings[id];
}

internal static class CodeLookup
{
    private static readonly Dictionary<int, int> Constants = new()
    {
        [0] = 0,
        [2] = 1,
    };

    public static int xsx(int id) => Constants[id];
}

internal readonly record struct CharByteEntry<TChar, TValue>(TChar Char, TValue Value);
