using System;
using System.Linq;

namespace WebBkAccess
{
    /// <summary>
    /// URIオブジェクトの拡張機能
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// URIにパスを付加する
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static Uri Append(this Uri uri, params string[] paths)
        {
            // Each step trims one slash from each side of the join, so "a/" plus "/b" yields
            // "a/b"; an empty path still adds a trailing slash.
            return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), path.TrimStart('/'))));
        }
    }
}
