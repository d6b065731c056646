using System.Text;

namespace SelreDex.Crypto.Http;

public static class UrlExtension
{
    /// <summary>
    /// 将指定的字符串数组（即路径数组 <paramref name="paths"/> ）中的每个元素都视作路径段并依次与扩展方法的调用者（即 string 类型的 <paramref name="baseUri"/> ）进行组合。 
    /// 该扩展方法决不检查组合出来的字符串是否符合 URL 的规范。
    /// <para>
    /// <example>
    /// 示例：
    /// <code><![CDATA[
    ///  const string baseUri = "http://www.abc.com";
    ///  var relativePath = new[] {  "index.aspx", "default.aspx"};
    ///  var urlString = baseUri.ConcatPathSegments(relativePath);
    /// ]]></code>
    /// 输出：
    /// <code><![CDATA[urlString == "http://www.abc.com/index.aspx/default.aspx"]]></code>
    /// </example>
    /// </para>
    /// </summary>
    /// <param name="baseUri">被扩展的字符串，即表示根路径的字符串</param>
    /// <param name="paths">用于和 URL 根路径 <paramref name="baseUri"/> 进行组合的路径</param>
    /// <returns>组合后的 URL 字符串</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="baseUri"/> 不允许是 <see langword="null"/>.</exception>
    public static string ConcatPathSegments(this string baseUri, params string[] paths)
    {
        // Only baseUri is null-checked. Null or empty segments are skipped below, not rejected.
        if (baseUri == null) throw new ArgumentNullException(nameof(baseUri));

        var urlBuilder = new StringBuilder(baseUri, 128);
        foreach (var path in paths)
        {
            // A lone "/" adds nothing, so joining "a" with "/" still gives "a".
            if (!string.IsNullOrEmpty(path) && path != "/")
            {
                if (urlBuilder.Length > 0 && urlBuilder[^1] == '/')
                {
                    urlBuilder.Remove(urlBuilder.Length - 1, 1);
                }
                // A slash is added only when the segment lacks one; a segment that already starts
                // with "/" is appended as is.
                if (!path.StartsWith('/'))
                {
                    urlBuilder.Append('/');
                }
                urlBuilder.Append(path);
            }
        }
        // A final trailing slash is always trimmed: "" plus "pay/" gives "/pay", and "a" plus "b/"
        // gives "a/b".
        return urlBuilder.Length > 0 && urlBuilder[^1] == '/'
            ? urlBuilder.ToString(0, urlBuilder.Length - 1)
            : urlBuilder.ToString();
    }
}
