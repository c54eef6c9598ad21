/*
 * Drives change requests through the shared running host, then checks the results in its pages and
 * its SQLite database. Submit fills and posts the request form for a part. One test checks that
 * the home page's button redirects to that form. The other files two requests on one part and
 * counts the ECOs for each description. The host's data persists across every class in the Host
 * collection, so each count of 1 needs its description to be used by no other test.
 */
using System;
using System.Net;
using Xunit;

namespace Fenromex.SP.Innovator.WebParts.Tests
{
    /// <summary>The change request form, its workflow's ECO, the Tasks tab</summary>
    [Collection("Host")]
    public class ChangeRequestTests
    {
        /// <summary>
        /// Part id both requests are filed against; the SQL below finds their ECOs through
        /// AFFECTED_ITEM.affected_id equal to it.
        /// </summary>
        private const string Frame = "10000000000000000000000000001100";
        private readonly Host _host;

        public ChangeRequestTests(Host host)
        {
            _host = host;
        }

        internal static void Submit(Host host, string partId, string description, string reason)
        {
            // The Owner given here is what later shows up as the ECO's owner identity, checked as
            // "Design Engineer" below.
            Page form = host.Open("/_layouts/FormServer.aspx?ID=" + partId + "&Owner=Design Engineer&PartNo=X&Source=" + host.Url + "/SitePages/Home.aspx");
            // An empty event target makes this a plain form post carrying the submit field;
            // success is a 302 Found, which Page accepts alongside 200.
            Page done = form.PostBack(string.Empty, "description", description, "reason", reason, "submit", "Submit");
            Assert.Equal(HttpStatusCode.Found, done.Response.StatusCode);
        }

        [Fact]
        public void TheButtonOpensTheFormWithThePartsIdOwnerAndNumber()
        {
            Page home = _host.Open(StructureBrowserTests.Home);

            // Posting the button's name with its value is how a browser reports a click on a
            // submit input; the client does not follow redirects, so the 302 and its Location stay
            // visible.
            Page redirect = home.PostBack(string.Empty, home.Button("Start Change Request"), "Start Change Request");

            // Unescaping lets the literal "Design Engineer" with its space be compared against the
            // Location.
            string location = Uri.UnescapeDataString(redirect.Response.Headers.Location.ToString());
            Assert.StartsWith(_host.Url + "/_layouts/FormServer.aspx?", location);
            Assert.Contains("&ID=" + IomUtilTests.Bicycle + "&Owner=Design Engineer&PartNo=BK-1000", location);

            Page unknown = _host.Open(StructureBrowserTests.UnknownPart);
            // For an unknown part id the same click must answer 200 rather than redirect.
            Assert.Equal(HttpStatusCode.OK, unknown.PostBack(string.Empty, unknown.Button("Start Change Request"), "Start Change Request").Response.StatusCode);
        }

        [Fact]
        public void EachCompletedWorkflowCreatesOneEcoForItsRequestOnly()
        {
            Submit(_host, Frame, "Stiffer frame", "Rider feedback");
            Submit(_host, Frame, "Lighter frame", "Weight");

            foreach (string description in new[] { "Stiffer frame", "Lighter frame" })
            {
                string where = " from SIMPLE_ECO E inner join SIMPLE_ECO_AFFECTED_ITEM A on A.source_id = E.id inner join AFFECTED_ITEM B on A.related_id = B.id"
                    + " where B.affected_id = '" + Frame + "' and B.action = 'change' and E.description = '" + description + "'";
                Assert.Equal(1L, _host.Sql("select count(*)" + where));
                // In SQLite "||" concatenates, so this yields the owner's and manager's identity
                // names joined by "|".
                Assert.Equal("Design Engineer|Change Specialist I", _host.Sql("select (select name from IDENTITY where id = E.owned_by_id) || '|' || (select name from IDENTITY where id = E.managed_by_id)" + where));
            }
            Assert.Equal("Weight", _host.Sql("select change_reason from SIMPLE_ECO where description = 'Lighter frame'"));

            Page home = _host.Open(StructureBrowserTests.Home);
            // Selecting BK-1100 and then its Tasks tab takes two postbacks; Data is the Composite
            // part's data area.
            Page frame = home.PostBack(home.LinkTarget("BK-1100 Frame Assembly"));
            string tasks = frame.PostBack(frame.LinkTarget("Tasks")).Data;
            Assert.Contains("Stiffer frame", tasks);
            Assert.Contains("Rider feedback", tasks);
        }
    }
}
