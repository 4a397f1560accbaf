using HtmlAgilityPack;

namespace Mp3Mp4U.Helper
{
    public static class StringUtil
    {
        /// <summary>
        /// The nodes of the page that the XPath selects, in document order; none gives an empty
        /// array.
        /// </summary>
        public static HtmlNode[] HtmlParseToArray(string html, string xpath)
        {
            var document = new HtmlDocument();
            document.LoadHtml(html);
            var nodes = document.DocumentNode.SelectNodes(xpath);
            return nodes == null ? new HtmlNode[0] : System.Linq.Enumerable.ToArray(nodes);
        }
    }
}
