/*
 * Checks that UrlEncodingParser reads an absolute URL's query, keeping repeated keys, dropping the
 * pair with an empty key and decoding %20, then writes the remaining pairs back unchanged.
 */
using Dratavo.Common.Url;
using Xunit;

namespace Dratavo.Tests.Common
{
    public class UrlEncodingParserTests
    {
        [Fact]
        public void ParsesQueryOfAbsoluteUrlAndRebuildsIt()
        {
            var parser = new UrlEncodingParser("http://127.0.0.1/path?a=1&a=2&=skipped&b=x%20y");

            Assert.Equal(new[] { "1", "2" }, parser.GetValues("a"));
            Assert.Equal("x y", parser["b"]);
            Assert.Equal(2, parser.Count);
            Assert.Equal("http://127.0.0.1/path?a=1&a=2&b=x%20y", parser.ToString());
        }
    }
}
