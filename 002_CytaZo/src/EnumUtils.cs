/*
 * Generic helpers that turn strings or ints into enum values, succeeding only when the result is a
 * declared member of the enum.
 */
using System;

namespace CytaZo
{
    public static class EnumUtils
    {
        public static bool TryParse<T>(string value, out T result) where T : struct, Enum
        {
            // Enum.TryParse also accepts numeric text such as "7", so IsDefined is needed to
            // reject numbers that no member carries.
            if (Enum.TryParse(value, ignoreCase: true, out result) && Enum.IsDefined(typeof(T), result))
            {
                return true;
            }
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
