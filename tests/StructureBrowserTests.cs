/*
 * Opens the bicycle's home page in the shared host and checks its structure browser. The whole BOM
 * must appear as postback links, a selected node must turn bold and appear in the Composite part,
 * and a collapsed node must stay hidden across a postback through a hidden field that lists
 * collapsed ids. Home and UnknownPart are reused by the other Host-collection classes.
 */
using System.Linq;
using Xunit;

namespace Fenromex.SP.Innovator.WebParts.Tests
{
    /// <summary>The part's structure, selecting a part, collapsed nodes across postbacks</summary>
    [Collection("Host")]
    public class StructureBrowserTests
    {
        internal const string Home = "/SitePages/Home.aspx?ID=" + IomUtilTests.Bicycle;
        /// <summary>
        /// The Composite part is expected to find no records for this id.
        /// </summary>
        internal const string UnknownPart = "/SitePages/Home.aspx?ID=10000000000000000000000000009999";
        private readonly Host _host;

        public StructureBrowserTests(Host host)
        {
            _host = host;
        }

        [Fact]
        public void ThePartsWholeBomShowsAsATreeAndTheCompositeShowsThePart()
        {
            Page page = _host.Open(Home);

            foreach (string part in new[] { "BK-1000 Bicycle", "BK-1100 Frame Assembly", "BK-1110 Frame", "BK-1111 Steel Tube", "BK-1200 Wheel" })
            {
                // A non-empty link target shows that the node is rendered as a postback link,
                // checked for each BOM level listed.
                Assert.NotEqual(string.Empty, page.LinkTarget(part));
            }
            Assert.Contains("<th>item_number</th><td>BK-1000</td>", page.Data);
            // The password's hidden field must reach the browser empty.
            Assert.Equal(string.Empty, page.Field("hdnInnovatorPassword"));
            Assert.Contains("No records found", _host.Open(UnknownPart).Data);
            // Without an ID in the query the page shows "No item specified".
            Assert.Contains("No item specified", _host.Open("/SitePages/Home.aspx").Html);
        }

        [Fact]
        public void ASelectedPartTurnsBoldAndTheCompositeShowsIt()
        {
            Page home = _host.Open(Home);

            Page page = home.PostBack(home.LinkTarget("BK-1200 Wheel"));

            Assert.Contains("style=\"font-weight:bold;\">BK-1200 Wheel</a>", page.Html);
            Assert.Contains("style=\"font-weight:normal;\">BK-1000 Bicycle</a>", page.Html);
            Assert.Contains("<th>item_number</th><td>BK-1200</td>", page.Data);
        }

        [Fact]
        public void ACollapsedNodeStaysCollapsedAcrossPostbacks()
        {
            Page home = _host.Open(Home);
            // Single needs exactly one field ending in $hdnCollapsedIds; its full name carries its
            // container prefix.
            string collapsed = home.Fields.Keys.Single(k => k.EndsWith("$hdnCollapsedIds"));

            // Posts a click on Steel Tube with the collapsed list set to "col" plus a node id; the
            // reply must then hide div plus that id and show the expand image on img plus that id.
            Page page = home.PostBack(home.LinkTarget("BK-1111 Steel Tube"), collapsed, "col40000000000000000000000000000001");

            Assert.Contains("document.getElementById('div40000000000000000000000000000001').style.display = 'none';", page.Html);
            Assert.Contains("document.getElementById('img40000000000000000000000000000001').src = '/_layouts/images/Fenromex.SP.Innovator.WebParts/Expand8x8.png';", page.Html);
        }
    }
}
