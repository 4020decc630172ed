using System.Globalization;

namespace System
{
    public static class StringExtensions
    {
        public static bool ToInt32(this string value, out int result)
            => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);

        public static bool IsNumber(this string value)
            => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        public static bool IsEquals(this string value, string other, bool ignoreCase)
            => string.Equals(value, other, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

        /// <summary>
        /// Joins a base address and a path with exactly one slash between them.
        /// </summary>
        public static string CombineUri(this string baseUri, string path)
            => baseUri.TrimEnd('/') + "/" + path.TrimStart('/');
    }

    /// <summary>
    /// Registered so that pages can inject it; nothing calls a member of it yet.
    /// </summary>
    public class RandomId
    {
    }
}

namespace System.Collections.Generic
{
    public static class CollectionExtensionsEx
    {
        /// <summary>
        /// Adds the item unless the list holds it already; true when it was added.
        /// </summary>
        public static bool AddOnce<T>(this List<T> list, T item)
        {
            if (list.Contains(item))
                return false;
            list.Add(item);
            return true;
        }

        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default;
    }
}
