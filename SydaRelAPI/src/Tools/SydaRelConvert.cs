/*
 * DateTime helpers that write and read fixed, culture-independent text forms, plus a function that
 * reverses the bit order of one byte.
 */
using System;
using SydaRel.API.Reflection;
using System.Web;
using System.Globalization;
using System.Windows.Forms;

namespace SydaRel.API.Tools
{
    /// <summary>
    /// Функции преобразования
    /// </summary>
    public static class SydaRelConvert
    {
        public static string ToSortableTime(this DateTime v)
        {
            // Year-first, fixed-width digits so plain text sorting matches time order; invariant
            // culture, as ParseSortableTime reads it.
            return v.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        public static string ToSortableDate(this DateTime v)
        {
            return v.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static DateTime ParseSortableTime(string t)
        {
            // Only the exact pattern is accepted, after trimming the ends, and other text throws a
            // FormatException.
            return DateTime.ParseExact(t.Trim(),
                "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture,
                DateTimeStyles.NoCurrentDateDefault);
        }


        /// <summary>
        /// Bit 7 becomes bit 0, bit 6 becomes bit 1, and so on. For example, 0x01 gives 0x80 and
        /// 0x06 (00000110) gives 0x60 (01100000).
        /// </summary>
        public static byte SwapByte(byte source)
        {
            unchecked
            {
                byte v = source;
                byte result =
                    (byte)((v & 0x80) >> 7 |
                    (v & 0x40) >> 5 |
                    (v & 0x20) >> 3 |
                    (v & 0x10) >> 1 |
                    (v & 0x08) << 1 |
                    (v & 0x04) << 3 |
                    (v & 0x02) << 5 |
                    (v & 0x01) << 7);
                return result;
            }
        }
    }
}
