// A small replacement for the outside EXIF library: it reads the tags that ImageHelper asks for
// from the bitmap's own PropertyItems and gives each one as readable text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;

namespace TIMMS.IMAGE
{
    public class EXIFextractor
    {
        // Each key maps to its EXIF tag and the format that adds its unit.
        private static readonly Dictionary<string, KeyValuePair<int, string>> tags = new Dictionary<string, KeyValuePair<int, string>>
        {
            { "Equip Model", new KeyValuePair<int, string>(0x0110, "{0}") },
            { "DTOrig", new KeyValuePair<int, string>(0x9003, "{0}") },
            { "Exposure Time", new KeyValuePair<int, string>(0x829A, "{0} s") },
            { "F-Number", new KeyValuePair<int, string>(0x829D, "f/{0}") },
            { "FocalLength", new KeyValuePair<int, string>(0x920A, "{0} mm") },
            { "ISO Speed", new KeyValuePair<int, string>(0x8827, "ISO {0}") },
            { "Aperture", new KeyValuePair<int, string>(0x9202, "{0}") },
            { "Shutter Speed", new KeyValuePair<int, string>(0x9201, "{0}") }
        };

        private readonly Bitmap bitmap;

        public EXIFextractor(ref Bitmap bitmap, string separator)
        {
            this.bitmap = bitmap;
        }

        /// <summary>
        /// The tag's value as text, or null when the picture lacks it or the key is unknown.
        /// </summary>
        public object this[string key]
        {
            get
            {
                KeyValuePair<int, string> tag;
                if (!tags.TryGetValue(key, out tag) || Array.IndexOf(bitmap.PropertyIdList, tag.Key) < 0)
                {
                    return null;
                }
                return string.Format(tag.Value, ToText(bitmap.GetPropertyItem(tag.Key)));
            }
        }

        private static string ToText(PropertyItem item)
        {
            byte[] v = item.Value;
            switch (item.Type)
            {
                case 3:
                    return BitConverter.ToUInt16(v, 0).ToString();
                case 5:
                    return ToText(BitConverter.ToUInt32(v, 0), BitConverter.ToUInt32(v, 4));
                case 10:
                    return ToText(BitConverter.ToInt32(v, 0), BitConverter.ToInt32(v, 4));
                default:
                    return Encoding.ASCII.GetString(v).TrimEnd('\0');
            }
        }

        // A rational below one reads as 1/N, as exposure times are written; any other as a decimal.
        private static string ToText(double numerator, double denominator)
        {
            double value = numerator / denominator;
            if (value > 0 && value < 1)
            {
                return "1/" + Math.Round(denominator / numerator).ToString(CultureInfo.InvariantCulture);
            }
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
}
