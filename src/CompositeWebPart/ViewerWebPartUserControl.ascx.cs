/*
 * Pulls a part's markup and 3D model address out of a SOAP item XML string and copies them into
 * two hidden fields, presumably for client-side use. Setting Data is the only trigger: it stores
 * the value and immediately runs LoadGeometry. LoadGeometry navigates the SOAP envelope to
 * Result/Item, reads the optional markup and url_3d nodes, and makes a relative url_3d absolute
 * against the current SharePoint web.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.XPath;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Fenromex.SP.Innovator.WebParts.Utils;

namespace Fenromex.SP.Innovator.WebParts.CompositeWebPart
{
    public partial class ViewerWebPartUserControl : UserControl
    {
        #region Members

        /// <summary>
        /// Backing field for Data; stays null until the setter runs, and LoadGeometry does nothing
        /// while it is null.
        /// </summary>
        IStructureData _data = null;

        #endregion Members

        #region Public Properties

        public IStructureData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // Runs after the assignment so LoadGeometry reads the new value; when the new
                // value is null or has empty XML, the hidden fields keep whatever they held
                // before.
                LoadGeometry();
            }
        }

        #endregion Public Properties

        #region Private Functions

        private void LoadGeometry()
        {
            if (_data != null &&
                !string.IsNullOrEmpty(_data.CurrentItemXml))
            {

                XPathDocument soap = new XPathDocument(new StringReader(_data.CurrentItemXml));
                XPathNavigator nav = soap.CreateNavigator();
                XmlNamespaceManager manager = new XmlNamespaceManager(nav.NameTable);
                manager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");

                string markup = string.Empty;
                if (nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/markup", manager) != null)
                {
                    // Double quotes are backslash-escaped and the value is trimmed before the
                    // anchored regexes below, so leading or trailing whitespace cannot stop ^ and
                    // $ from matching the CDATA markers.
                    markup = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/markup", manager).Value.Replace("\"", "\\\"").Trim();
                    markup = Regex.Replace(markup, "^<!\\[CDATA\\[", string.Empty);
                    markup = Regex.Replace(markup, "\\]\\]>$", string.Empty);
                }

                string url_3d = string.Empty;
                if (nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/url_3d", manager) != null)
                {
                    url_3d = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/url_3d", manager).Value;
                    if (!string.IsNullOrEmpty(url_3d))
                    {
                        // Either form ends up joined with a single slash: with web URL {web},
                        // "/models/a.x" and "models/a.x" both become "{web}/models/a.x".
                        if (url_3d.StartsWith("/"))
                        {
                            url_3d = string.Format("{0}{1}", SPContext.Current.Web.Url, url_3d);
                        }
                        else
                        {
                            url_3d = string.Format("{0}/{1}", SPContext.Current.Web.Url, url_3d);
                        }
                    }
                }

                // Both fields are always written here, with an empty string when a node is
                // missing.
                hdnMarkup.Value = markup;
                hdnUrl3d.Value = url_3d;
            }
        }

        #endregion Private Functions
    }
}
