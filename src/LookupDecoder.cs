/// <summary>
/// Converts a string to bytes through a character table built once in the static constructor, where
/// each character's byte is its position in a fixed alphabet string; Decode passes input characters
/// to DecodeChar for lookup.
/// </summary>
internal static class LookupDecoder
{
    private static readonly System.Collections.Generic.Dictionary<char, byte> CharValues;
    static LookupDecoder()
    {
        // ToDictionary throws if the alphabet repeats a character; positions past 255 wrap when
        // cast to byte.
        LookupDecoder.CharValues = System.Linq.Enumerable.ToDictionary<CharByteEntry<char, byte>, char, byte>(System.Linq.Enumerable.Select<char, CharByteEntry<char, byte>>((System.Collections.Generic.IEnumerable<char>)ErrorMessages.xsr(11597), new System.Func<char, int, CharByteEntry<char, byte>>((char character, int index) => new CharByteEntry<char, byte>(character, (byte)index))), (CharByteEntry<char, byte> entry) => entry.Char, (CharByteEntry<char, byte> entry) => entry.Value);
    }
    public static byte[] Decode(string value)
    {
        // A null input yields null rather than an exception.
        if (((value == null) ? 0 : 1) == 0)
        {
            return null;
        }
        byte[] array = new byte[value.Length];
        for (int i = CodeLookup.xsx(0); i < array.Length; i += CodeLookup.xsx(2))
        {
            array[i] = LookupDecoder.DecodeChar(value[i]);
        }
        return array;
    }
    private static byte DecodeChar(char character)
    {
        byte result;
        // The character is uppercased first, so lowercase input matches only uppercase table keys.
        if (!LookupDecoder.CharValues.TryGetValue(char.ToUpper(character), out result))
        {
            // The offending character is appended to the message.
            throw new System.ArgumentException(ErrorMessages.xsr(11566) + character, ErrorMessages.xsr(11530));
        }
        return result;
    }
}
