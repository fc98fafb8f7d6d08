/*
 * Formats dates and byte counts as display text, with the date patterns taken from the current UI
 * culture.
 */
using System;
using System.Globalization;

namespace ObviRio
{
    public static class StringHelper
    {
        /// <summary>
        /// Puts the time before the date, each in its short culture pattern, joined by one space.
        /// </summary>
        public static string ToShortTimeDateString(this DateTime datetime)
        {
            return datetime.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern) + " " + datetime.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
        }

        public static string ToLongTimeDateString(this DateTime datetime)
        {
            return datetime.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.LongTimePattern) + " " + datetime.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.LongDatePattern);
        }

        /// <summary>
        /// Divides by 1024 per step and rounds to two decimals. For example, 1536 gives 1.5 kB, and
        /// anything below 1024, negatives included, stays in bytes.
        /// </summary>
        public static string ToReadableFileSize(this long size)
        {
            if (size < 1024)
            {
                return $"{size.ToString()} b";
            }
            else if (size < (1024 * 1024))
            {
                return $"{Math.Round(size / 1024d, 2).ToString()} kB";
            }
            else if (size < (1024 * 1024 * 1024))
            {
                return $"{Math.Round(size / 1024d / 1024d, 2).ToString()} MB";
            }
            else
            {
                return $"{Math.Round(size / 1024d / 1024d / 1024d, 2).ToString()} GB";
            }
        }
    }
}
