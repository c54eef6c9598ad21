/*
 * Clicks Create Workspace for the bicycle twice and checks that the result is the same as for one
 * click. Both clicks must redirect to the same site, Shared Documents must hold one summary
 * report, the Workspaces list must have one row, and PART.url_workspace must record the site. The
 * change request filed first must appear in that report.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Xunit;

namespace Fenromex.SP.Innovator.WebParts.Tests
{
    /// <summary>The part's workspace, its record, its summary report</summary>
    [Collection("Host")]
    public class WorkspaceTests
    {
        private readonly Host _host;

        public WorkspaceTests(Host host)
        {
            _host = host;
        }

        [Fact]
        public void CreatingTheWorkspaceTwiceMakesOneSiteRecordAndReport()
        {
            // Gives the report a change request to list, looked for below as "Wider tyres".
            ChangeRequestTests.Submit(_host, IomUtilTests.Bicycle, "Wider tyres", "Comfort");

            for (int i = 0; i < 2; i++)
            {
                Page home = _host.Open(StructureBrowserTests.Home);
                Page redirect = home.PostBack(string.Empty, home.Button("Create Workspace"), "Create Workspace");
                Assert.Equal(HttpStatusCode.Found, redirect.Response.StatusCode);
                // The site is named from the item number and revision, as in "BK-1000 - Rev B".
                Assert.Equal(_host.Url + "/BK-1000 - Rev B", Uri.UnescapeDataString(redirect.Response.Headers.Location.ToString()));
            }

            Page unknown = _host.Open(StructureBrowserTests.UnknownPart);
            // For an unknown part the click must answer 200 rather than redirect.
            Assert.Equal(HttpStatusCode.OK, unknown.PostBack(string.Empty, unknown.Button("Create Workspace"), "Create Workspace").Response.StatusCode);

            string documents = Path.Combine(_host.WebRoot, "BK-1000 - Rev B", "Shared Documents");
            // Exactly one file name shows that the second click did not add a second report.
            Assert.Equal(new[] { "Summary Report of Part_BK-1000 - Rev B.xlsx" }, Directory.GetFiles(documents).Select(Path.GetFileName));
            using (XLWorkbook report = new XLWorkbook(Path.Combine(documents, "Summary Report of Part_BK-1000 - Rev B.xlsx")))
            {
                // Reads every used cell of the first sheet as formatted text; BK-1100 and Wheel
                // are expected from the BOM rows, and one picture from the part's image.
                string[] cells = report.Worksheet(1).CellsUsed().Select(c => c.GetFormattedString()).ToArray();
                Assert.Contains("BK-1000", cells);
                Assert.Contains("BK-1100", cells);
                Assert.Contains("Wheel", cells);
                Assert.Contains("Wider tyres", cells);
                Assert.Single(report.Worksheet(1).Pictures);
            }

            string workspaces = _host.Open("/_layouts/listview.aspx?List=Workspaces").Html;
            // A single BK-1000 cell means the second click added no second workspace record.
            Assert.Single(Regex.Matches(workspaces, "<td>BK-1000</td>").Cast<Match>());
            Assert.Equal("BK-1000 - Rev B", _host.Sql("select url_workspace from PART where id = '" + IomUtilTests.Bicycle + "'"));
        }
    }
}
