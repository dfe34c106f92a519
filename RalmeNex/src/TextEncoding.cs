/*
 * Names the text encodings available: hexadecimal and Base32.
 */
namespace RalmeNex
{
    public enum TextEncoding
    {
        Hex,
        Base32
    }
}
