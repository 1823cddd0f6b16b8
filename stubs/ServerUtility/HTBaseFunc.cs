// Stand-in for the maker's library: value conversions and string helpers used by the server.
// Packed strings use ";" between items and "=" between a key and its value (for example "101=3;102=1")
// unless the caller names other separators.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ServerUtility
{
    public static class HTBaseFunc
    {
        private const string ItemSeparator = ";";
        private const string ValueSeparator = "=";

        #region Null conversions
        /// <summary>
        /// null, DBNull and an empty string give 0; anything else goes through Convert.
        /// </summary>
        public static int NullToInt(object value)
        {
            if (IsNullValue(value))
                return 0;
            return Convert.ToInt32(value);
        }

        public static long NullToLong(object value)
        {
            if (IsNullValue(value))
                return 0;
            return Convert.ToInt64(value);
        }

        public static double NullToDouble(object value)
        {
            if (IsNullValue(value))
                return 0;
            return Convert.ToDouble(value);
        }

        /// <summary>
        /// null and DBNull give "", anything else its ToString().
        /// </summary>
        public static string NullToStr(object value)
        {
            if (value == null || value is DBNull)
                return "";
            return value.ToString();
        }

        /// <summary>
        /// null, DBNull and an empty string give DateTime.MinValue.
        /// </summary>
        public static DateTime NullToDateTime(object value)
        {
            if (IsNullValue(value))
                return DateTime.MinValue;
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// null and DBNull give false; numbers are true when not 0; strings may be a number or "true"/"false".
        /// </summary>
        public static bool NullToBool(object value)
        {
            if (IsNullValue(value))
                return false;
            string text = value as string;
            if (text != null)
            {
                long number;
                if (long.TryParse(text.Trim(), out number))
                    return number != 0;
                return Convert.ToBoolean(text.Trim());
            }
            return Convert.ToBoolean(value);
        }

        private static bool IsNullValue(object value)
        {
            if (value == null || value is DBNull)
                return true;
            string text = value as string;
            return text != null && text.Trim() == "";
        }
        #endregion

        #region String helpers
        /// <summary>
        /// Parses the whole string as an int; throws on text that is not a number (callers put "0" in front
        /// of a value that may be empty).
        /// </summary>
        public static int StringToInt32(string value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// The part number <paramref name="index"/> (from 0) of <paramref name="source"/> split at
        /// <paramref name="separator"/>; "" when there is no such part.
        /// </summary>
        public static string DepartStr(string source, string separator, int index)
        {
            if (source == null || index < 0)
                return "";
            string[] parts = source.Split(new string[] { separator }, StringSplitOptions.None);
            if (index >= parts.Length)
                return "";
            return parts[index];
        }

        /// <summary>
        /// Same as the three-argument form with the default separators: a string that holds ";" is split into
        /// its items, a single item ("key=value") is split into key and value.
        /// </summary>
        public static string DepartStr(string source, int index)
        {
            if (source != null && source.Contains(ItemSeparator))
                return DepartStr(source, ItemSeparator, index);
            return DepartStr(source, ValueSeparator, index);
        }

        /// <summary>
        /// The value of <paramref name="key"/> in a "key=value;key=value" string; "" when the key is absent.
        /// </summary>
        public static string GetParmStr(string source, string key)
        {
            return GetParmStr(source, ItemSeparator, ValueSeparator, key);
        }

        /// <summary>
        /// Splits <paramref name="source"/> into items at <paramref name="itemSeparator"/>, each item into key and
        /// value at the first <paramref name="valueSeparator"/>, and returns the value of the first item whose key
        /// is <paramref name="key"/>; "" when none matches. With an empty value separator and key the first item
        /// is returned whole.
        /// </summary>
        public static string GetParmStr(string source, string itemSeparator, string valueSeparator, string key)
        {
            if (source == null)
                return "";
            foreach (string item in source.Split(new string[] { itemSeparator }, StringSplitOptions.None))
            {
                int pos = item.IndexOf(valueSeparator, StringComparison.Ordinal);
                if (pos < 0)
                    continue;
                if (item.Substring(0, pos).Trim() == key)
                    return item.Substring(pos + valueSeparator.Length);
            }
            return "";
        }

        /// <summary>
        /// A quoted string literal for SQL text and DataView filters: 'text' with every ' doubled.
        /// </summary>
        public static string Expr(string value)
        {
            return "'" + NullToStr(value).Replace("'", "''") + "'";
        }

        /// <summary>
        /// <paramref name="value"/> repeated <paramref name="count"/> times.
        /// </summary>
        public static string FillStr(string value, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
                sb.Append(value);
            return sb.ToString();
        }

        /// <summary>
        /// The index (from 0) of the last <paramref name="find"/> in <paramref name="source"/>, -1 when absent.
        /// </summary>
        public static int DownPosStr(string source, string find)
        {
            if (source == null)
                return -1;
            return source.LastIndexOf(find, StringComparison.Ordinal);
        }

        /// <summary>
        /// The text from index <paramref name="start"/> (from 0) to the end; "" past the end.
        /// </summary>
        public static string MidStr(string source, int start)
        {
            if (source == null)
                return "";
            if (start < 0)
                start = 0;
            if (start >= source.Length)
                return "";
            return source.Substring(start);
        }

        /// <summary>
        /// The last <paramref name="length"/> characters (the whole string when it is shorter).
        /// </summary>
        public static string RightStr(string source, int length)
        {
            if (source == null || length <= 0)
                return "";
            if (length >= source.Length)
                return source;
            return source.Substring(source.Length - length);
        }
        #endregion

        #region INI file
        /// <summary>
        /// Reads <paramref name="key"/> of [<paramref name="section"/>] from an INI file (names compared without
        /// case, lines starting with ';' or '#' skipped, surrounding quotes removed). Returns
        /// <paramref name="defaultValue"/> when the file, the section or the key is missing.
        /// </summary>
        public static string GetIniFileString(string iniFile, string section, string key, string defaultValue)
        {
            if (!File.Exists(iniFile))
                return defaultValue;
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(iniFile))
            {
                string line = rawLine.Trim();
                if (line == "" || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                if (!inSection)
                    continue;
                int pos = line.IndexOf('=');
                if (pos < 0 || !string.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    continue;
                string value = line.Substring(pos + 1).Trim();
                if (value.Length >= 2 && ((value.StartsWith("\"") && value.EndsWith("\"")) || (value.StartsWith("'") && value.EndsWith("'"))))
                    value = value.Substring(1, value.Length - 2);
                return value;
            }
            return defaultValue;
        }
        #endregion

        #region Compression
        /// <summary>
        /// Compresses the UTF-8 bytes of <paramref name="source"/> in zlib format (deflate with the zlib header).
        /// </summary>
        public static bool CompressStr(string source, ref byte[] data)
        {
            if (source == null)
                return false;
            byte[] raw = Encoding.UTF8.GetBytes(source);
            using (MemoryStream output = new MemoryStream())
            {
                using (ZLibStream zlib = new ZLibStream(output, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw, 0, raw.Length);
                }
                data = output.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Reverses CompressStr; false when <paramref name="data"/> is null or not zlib data.
        /// </summary>
        public static bool DecompressStr(byte[] data, ref string result)
        {
            if (data == null)
                return false;
            try
            {
                using (ZLibStream zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
                using (MemoryStream output = new MemoryStream())
                {
                    zlib.CopyTo(output);
                    result = Encoding.UTF8.GetString(output.ToArray());
                }
                return true;
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }
        #endregion
    }
}
