// Stand-in for the JoinStrings extension of Microsoft.Practices.ObjectBuilder2 (Unity 2/3),
// which later Unity packages no longer have.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// Extension methods on sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Joins the text of each item, with the separator between them.
        /// </summary>
        public static string JoinStrings<T>(this IEnumerable<T> source, string separator)
        {
            return string.Join(separator, source.Select(item => item.ToString()));
        }
    }
}
