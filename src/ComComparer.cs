using System;
using System.Collections.Generic;
using System.Globalization;

namespace Telbetec.Utils
{
    /// <summary>
    /// Orders serial port names by their text part, then by their trailing number compared as a
    /// number, so COM2 comes before COM10 and /dev/ttyS2 before /dev/ttyS10.
    /// </summary>
    internal sealed class ComComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                return String.CompareOrdinal(x, y);
            }

            int xDigits = TrailingDigitsStart(x);
            int yDigits = TrailingDigitsStart(y);

            int result = String.Compare(x.Substring(0, xDigits), y.Substring(0, yDigits), StringComparison.OrdinalIgnoreCase);
            if (result != 0)
            {
                return result;
            }

            // Leading zeros are dropped, so the longer digit run is the larger number.
            string xNumber = x.Substring(xDigits).TrimStart('0');
            string yNumber = y.Substring(yDigits).TrimStart('0');
            if (xNumber.Length != yNumber.Length)
            {
                return xNumber.Length.CompareTo(yNumber.Length);
            }

            result = String.CompareOrdinal(xNumber, yNumber);
            return result != 0 ? result : String.CompareOrdinal(x, y);
        }

        private static int TrailingDigitsStart(string text)
        {
            int index = text.Length;
            while (index > 0 && Char.IsDigit(text[index - 1]))
            {
                index--;
            }
            return index;
        }
    }
}
