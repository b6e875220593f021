using Xunit;

namespace SiteBuilder.Tests
{
    /// <summary>DbLib and DataReaderEx against the database stand-in, inside a request of the site.</summary>
    [Collection("site")]
    public class DataTests
    {
        private readonly SiteFixture Site;

        public DataTests(SiteFixture site)
        {
            Site = site;
        }

        [Fact]
        public void DbLibWritesWithParametersAndReadsPagesAndTypes()
        {
            string r = Site.Call("dblib");
            Assert.Contains("page=2,3\n", r);
            Assert.Contains("count=5\n", r);
            Assert.Contains("types=Int32,Int32,Decimal,DateTime\n", r);
            Assert.Contains("first=It's 1,2026-01-01 08:30,1.25\n", r);
            // Row 2 keeps its single quote as written, so the write goes through parameters rather
            // than being pasted into the SQL text.
            Assert.Contains("visited=1:It's 1:1;2:O'Neil:0;3:It's 3:4;4:It's 4:5;5:It's 5:6;\n", r);
            Assert.Contains("empty=0[]0\n", r);
        }
    }
}
