// Stand-in for the outside library CalroVex.CommonComponents.General (not available): turns doubles into text.
using System;
using System.Globalization;

namespace CalroVex.CommonComponents.General
{
    public static class DoubleFormatter
    {
        public enum DoubleFormat
        {
            /// <summary>Fixed point with the given number of decimals.</summary>
            F,
            /// <summary>Round-trip: the shortest text that reads back as the same double.</summary>
            R,
            /// <summary>Scientific with 8 decimals in the mantissa.</summary>
            e8,
            /// <summary>Whole number without separators (serial numbers).</summary>
            Serial,
            Fixed = F,
        }

        /// <summary>Formats value in the current culture; NaN gives an empty text.</summary>
        public static string Format(double value, DoubleFormat format, int precision = 0, bool RemoveTrailingZeros = false)
        {
            if (double.IsNaN(value))
            {
                return string.Empty;
            }
            CultureInfo culture = CultureInfo.CurrentCulture;
            string text;
            switch (format)
            {
                case DoubleFormat.R:
                    text = value.ToString("R", culture);
                    break;
                case DoubleFormat.e8:
                    text = value.ToString("e8", culture);
                    break;
                case DoubleFormat.Serial:
                    text = Math.Round(value, MidpointRounding.AwayFromZero).ToString("F0", culture);
                    break;
                default:
                    text = value.ToString("F" + Math.Max(0, Math.Min(precision, 15)), culture);
                    break;
            }
            return RemoveTrailingZeros ? TrimZeros(text, culture.NumberFormat.NumberDecimalSeparator) : text;
        }

        /// <summary>Drops trailing zeros of the decimals (and a separator left alone), keeping any exponent.</summary>
        private static string TrimZeros(string text, string separator)
        {
            int point = text.IndexOf(separator, StringComparison.Ordinal);
            if (point < 0)
            {
                return text;
            }
            int exponent = text.IndexOfAny(new[] { 'e', 'E' }, point);
            string mantissa = exponent < 0 ? text : text.Substring(0, exponent);
            string tail = exponent < 0 ? string.Empty : text.Substring(exponent);
            mantissa = mantissa.TrimEnd('0');
            if (mantissa.EndsWith(separator, StringComparison.Ordinal))
            {
                mantissa = mantissa.Substring(0, mantissa.Length - separator.Length);
            }
            return mantissa + tail;
        }
    }
}
