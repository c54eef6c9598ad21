/*
 * Opens the Composite web part's tabs for the bicycle in the shared host and checks what each tab
 * shows. Tab clicks one tab's LinkButton; the tests then read the data area, follow a further
 * link, or read hidden fields.
 */
using Xunit;

namespace Fenromex.SP.Innovator.WebParts.Tests
{
    /// <summary>The Composite web part's tabs over the selected part</summary>
    [Collection("Host")]
    public class CompositeTests
    {
        private readonly Host _host;

        public CompositeTests(Host host)
        {
            _host = host;
        }

        /// <summary>
        /// Each call reloads the home page, so every tab starts from the bicycle with no earlier
        /// selection.
        /// </summary>
        private Page Tab(string tab)
        {
            Page home = _host.Open(StructureBrowserTests.Home);
            return home.PostBack(home.LinkTarget(tab));
        }

        [Fact]
        public void DocumentsListThePartsDocumentsAndNoRecordsForAPartWithout()
        {
            Page documents = Tab("Documents");

            Assert.Contains("DOC-100 Bicycle Assembly Drawing", documents.Data);
            Assert.Contains("DOC-101 Bicycle Specification", documents.Data);
            // Selecting the wheel from the Documents tab must list no documents for it.
            Assert.Contains("No records found", documents.PostBack(documents.LinkTarget("BK-1200 Wheel")).Data);
        }

        [Fact]
        public void ChangeOrdersShowTheOlderGenerationsEcoAndNotAnotherParts()
        {
            string data = Tab("Change Orders").Data;

            Assert.Contains("ECO-0001", data);
            Assert.DoesNotContain("ECO-0002", data);
        }

        [Fact]
        public void GeometryHandsTheViewerTheMarkupAndAbsolute3dUrlAndHidesWithoutOne()
        {
            Page geometry = Tab("Geometry");

            // The 3D URL must be absolute, built from the host's own base URL.
            Assert.Equal(_host.Url + "/SiteAssets/BK-1000.jt", geometry.Field("hdnUrl3d"));
            Assert.Contains("Check weld", geometry.Field("hdnMarkup"));

            Page wheel = geometry.PostBack(geometry.LinkTarget("BK-1200 Wheel"));
            // An empty LinkTarget means no Geometry link is rendered for the wheel, and the data
            // area then shows the wheel's properties.
            Assert.Equal(string.Empty, wheel.LinkTarget("Geometry"));
            Assert.Contains("<th>item_number</th><td>BK-1200</td>", wheel.Data);
        }
    }
}
