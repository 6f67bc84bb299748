/*
 * Reads typed values out of LitJson objects and arrays, falling back to a caller's default. Every
 * keyed getter first goes through Get, which gives null for a null or non-object container or an
 * absent key, and each getter turns that null into its default. The plain getters then test
 * JsonData's type flags, while the Auto getters convert across types through Number (to text) or
 * ToLong (to integers). The int Auto getters read a long first and narrow it with a cast.
 */
using System;
using System.Globalization;
using LitJson;

namespace Utils.JSON
{
    /// <summary>
    /// Reads fields of a LitJson object. A missing key or a JSON null gives the default. The plain
    /// getters take the value only when it has the asked JSON type; the Auto getters convert it
    /// whichever JSON type it came as (an int sent as "12", a string sent as 12, ...).
    /// </summary>
    public static class JSONHelper
    {
        public static string GetStringParam(JsonData data, string key, string defaultValue = "")
        {
            var value = Get(data, key);
            // Only a JSON string is taken; a number such as 12 gives the default here, whereas
            // GetStringParamAuto would give "12".
            return value != null && value.IsString ? (string)value : defaultValue;
        }

        public static int GetIntParam(JsonData data, string key, int defaultValue = 0)
        {
            var value = Get(data, key);
            if (value == null)
            {
                return defaultValue;
            }
            if (value.IsInt)
            {
                return (int)value;
            }
            // A number too large for a JSON int arrives as a long and is narrowed by the cast;
            // doubles, strings and booleans give the default.
            return value.IsLong ? (int)(long)value : defaultValue;
        }

        public static bool GetBoolParam(JsonData data, string key, bool defaultValue = false)
        {
            var value = Get(data, key);
            return value != null && value.IsBoolean ? (bool)value : defaultValue;
        }

        public static string GetStringParamAuto(JsonData data, string key, string defaultValue = "")
        {
            var value = Get(data, key);
            // Objects and arrays have no scalar text form, so they give the default rather than
            // their JSON.
            if (value == null || value.IsObject || value.IsArray)
            {
                return defaultValue;
            }
            if (value.IsString)
            {
                return (string)value;
            }
            if (value.IsBoolean)
            {
                return (bool)value ? "true" : "false";
            }
            // Invariant culture keeps the decimal point fixed, so 2.5 becomes "2.5" whatever the
            // device locale.
            return Convert.ToString(Number(value), CultureInfo.InvariantCulture);
        }

        public static int GetIntParamAuto(JsonData data, string key, int defaultValue = 0)
        {
            // The int default is widened and passed through ToLong, so a missing key gives it back
            // unchanged.
            return (int)GetLongParamAuto(data, key, defaultValue);
        }

        /// <summary>
        /// Reads element <paramref name="index"/> of a JSON array.
        /// </summary>
        public static int GetIntParamAuto(JsonData data, int index, int defaultValue)
        {
            // Anything but an array, or an index outside 0 to Count-1, gives the default.
            if (data == null || !data.IsArray || index < 0 || index >= data.Count)
            {
                return defaultValue;
            }
            return (int)ToLong(data[index], defaultValue);
        }

        public static long GetLongParamAuto(JsonData data, string key, long defaultValue = 0)
        {
            return ToLong(Get(data, key), defaultValue);
        }

        private static JsonData Get(JsonData data, string key)
        {
            // Returning null here is what turns a non-object container or an absent key into the
            // caller's default.
            if (data == null || !data.IsObject || !data.Keys.Contains(key))
            {
                return null;
            }
            return data[key];
        }

        private static object Number(JsonData value)
        {
            if (value.IsInt)
            {
                return (int)value;
            }
            if (value.IsLong)
            {
                return (long)value;
            }
            // Anything neither int nor long is read as a double; the only caller reaches here
            // after ruling out strings, booleans, objects and arrays.
            return (double)value;
        }

        private static long ToLong(JsonData value, long defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            if (value.IsInt)
            {
                return (int)value;
            }
            if (value.IsLong)
            {
                return (long)value;
            }
            if (value.IsDouble)
            {
                // The cast truncates toward zero, so 3.9 gives 3 and -3.9 gives -3.
                return (long)(double)value;
            }
            if (value.IsBoolean)
            {
                return (bool)value ? 1 : 0;
            }
            if (value.IsString)
            {
                long parsed;
                // Integer text is tried first so large whole numbers keep full precision; "12.7"
                // fails here and falls to the double parse below, giving 12.
                if (long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                {
                    return parsed;
                }
                double parsedDouble;
                if (double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedDouble))
                {
                    return (long)parsedDouble;
                }
            }
            // Unparseable text, objects and arrays end here.
            return defaultValue;
        }
    }
}
