/*
 * Converts strings and integers to enum values and succeeds only for defined members. A bad
 * integer is logged as a warning, while a bad string just returns false.
 */
using System;

namespace CytaZo.Pipeline
{
    public static class EnumUtils
    {
        public static bool TryParse<T>(string value, out T result) where T : struct, Enum
        {
            // Enum.TryParse also accepts undefined numeric strings such as "99", and IsDefined
            // then rejects them.
            if (Enum.TryParse(value, ignoreCase: true, out result) && Enum.IsDefined(typeof(T), result))
                return true;

            return false;
        }

        public static bool FromValue<T>(int value, out T result) where T : Enum
        {
            if (Enum.IsDefined(typeof(T), value))
            {
                result = (T)Enum.ToObject(typeof(T), value);
                return true;
            }

            result = default;
            Logger.LogWarning($"Received invalid value {value} for enum {typeof(T).Name}");
            return false;
        }
    }
}
