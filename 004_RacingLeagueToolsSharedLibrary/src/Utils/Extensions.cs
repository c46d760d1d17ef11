using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RacingLeagueTools.SharedLibrary.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Сделать первый символ стрики маленьким.
        /// </summary>
        public static string FirstCharToLowerCase(this string str)
        {
            // Only an upper-case first character changes. Null, empty and already lower-case
            // strings come back as they are.
            if (!string.IsNullOrEmpty(str) && char.IsUpper(str[0]))
                return str.Length == 1 ? char.ToLower(str[0]).ToString() : char.ToLower(str[0]) + str[1..];

            return str;
        }

        /// <summary>
        /// Выделить все флаги в обозначенном значении.
        /// </summary>
        public static IEnumerable<Enum> GetFlags(this Enum input)
        {
            // Combined members are yielded too, and so is a zero-valued member, because HasFlag
            // with zero is always true.
            foreach (Enum value in Enum.GetValues(input.GetType()))
                if (input.HasFlag(value))
                    yield return value;
        }

        /// <summary>
        /// Если строка не короче maxChars, обрезать ее до последнего пробела либо до maxChars и добавить postfix.
        /// </summary>
        public static string TruncateLongStringAtWord(this string inputString, int maxChars, string postfix = "...")
        {
            if (maxChars <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxChars));

            if (inputString == null || inputString.Length < maxChars)
                return inputString;

            // Searches backwards from index maxChars. Example: "hello world", maxChars 8 finds the
            // space at 5 and gives "hello...".
            int lastSpacePos = inputString.LastIndexOf(" ", maxChars);
            // If there is no space, or the only one is at index 0, the cut is made at exactly
            // maxChars.
            int wordCharCount = lastSpacePos > 0 ? lastSpacePos : maxChars;
            var trimmedString = inputString.Substring(0, wordCharCount).Trim() + postfix;

            return trimmedString;
        }

        public static int TryConvertToInt32(this string inputString)
        {
            // Null or unparsable text yields 0, the same as a real "0".
            if (int.TryParse(inputString, out int result))
            {
                return result;
            }
            return 0;
        }        

        /// <summary>
        /// Попробовать превратить double в int32
        /// </summary>
        public static int TryConvertToInt32(this double value)
        {
            if (double.IsNaN(value))
            {
                return 0;
            }
            // Math.Round uses banker's rounding and the sign is then dropped: -2.6 gives 3, and
            // 2.5 gives 2. Values beyond the Int32 range make Convert.ToInt32 throw
            // OverflowException.
            value = Math.Abs(Math.Round(value));
            return Convert.ToInt32(value);
        }        
        
        /// <summary>
        /// Попробовать превратить float в int32
        /// </summary>
        public static int TryConvertToInt32(this float value)
        {
            if (float.IsNaN(value))
            {
                return 0;
            }
            value = (float)Math.Abs(Math.Round(value));
            // Out-of-range magnitudes return 0 instead of throwing.
            if (value < Int32.MinValue || value > Int32.MaxValue)
            {
                return 0;
            }
            return Convert.ToInt32(value);
        }

        public static string TrimEndEmptyNewLines(this string text)
        {
            // Only trailing line breaks are removed: "\r\nabc\r\n" becomes "\r\nabc".
            return text.TrimEnd('\r', '\n');
        }
    }
}
