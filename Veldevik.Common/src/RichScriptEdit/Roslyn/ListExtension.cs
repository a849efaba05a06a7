/*
 * Helpers for string lists: ordered element-wise comparison, replacing a list's contents, and an
 * order-sensitive combined hash.
 */
namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    static class ListExtension
    {
        public static bool EqualsTo(this IList<string> x, IList<string> y, bool ignoreCase)
        {
            // A length mismatch returns false before any element is compared.
            if (x.Count != y.Count)
                return false;

            for (int i = 0; i < x.Count; i++)
            {
                if (String.Compare(x[i], y[i], ignoreCase) != 0)
                    return false;
            }

            return true;
        }

        public static void CopyTo(this IList<string> source, IList<string> dest)
        {
            dest.Clear();
            foreach (var item in source)
                dest.Add(item);
        }

        public static int CombineHash(int newHash, int currentHash)
        {
            unchecked
            {
                // Wraps on overflow. For a list ["a"], the result is hash("a") * -1521134295 + 0.
                return (newHash * -1521134295) + currentHash;
            }
        }

        public static int GetHashValues(this IList<string> values)
        {
            // An empty list hashes to 0, and reordering the items changes the result.
            var result = 0;
            foreach (var item in values)
                result = CombineHash(item.GetHashCode(), result);

            return result;
        }
    }
}
