/*
 * Uppercases a string's first character; null returns null, and empty or one-character strings are
 * uppercased whole.
 */
using System;

namespace RalmeNex.Shared.ExportFormatter
{
    public static class FormatterHelper
    {
        public static string FirstLetterToUpper(string str)
        {
            if (str == null)
                return null;

            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            return str.ToUpper();
        }

    }
}
