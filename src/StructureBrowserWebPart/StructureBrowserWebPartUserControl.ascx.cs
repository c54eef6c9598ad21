/*
 * Shows a part's bill-of-materials tree, lets the user select parts in it, and offers two actions
 * on the selected part: open a change-request form or create a per-part workspace site. On the
 * first request the ID query-string value fetches the part and its BOM through IomUtil; the BOM
 * XML is kept in view state and, on every request, run through an XSLT and parsed into controls.
 * ManageDynamicControls then wires each LinkButton in that tree to OnItemSelect, and
 * RestoreTreeState re-collapses the nodes recorded on the client. OnCreateSite finds or creates
 * the workspace, lists it, updates the part, uploads an Excel summary and redirects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using OOXMLGenerator.DataStructure;
using OOXMLGenerator.Report;
using Fenromex.SP.Innovator.WebParts.Utils;

namespace Fenromex.SP.Innovator.WebParts.StructureBrowserWebPart
{
    public partial class StructureBrowserWebPartUserControl : UserControl
    {
        #region Members

        /// <summary>
        /// Null until ManageDynamicControls meets the first LinkButton; each entry maps a tree
        /// LinkButton to the "ItemSelectionChanged" name.
        /// </summary>
        private Dictionary<Control, string> _triggerControls = null;
        
        #endregion Members

        // the selected part's XML: in view state for the workspace actions, in hdnCurrentItem for the connected web part
        private string CurrentItem
        {
            get
            {
                return this.ViewState["CurrentItem"] as string ?? string.Empty;
            }
            set
            {
                // The view-state copy is what GetWorkspace and GetPartThumbnailUrl read; the
                // hidden-field copy is what OnInitChangeRequest reads after it is posted back.
                this.ViewState["CurrentItem"] = value;
                this.hdnCurrentItem.Value = value;
            }
        }

        #region Public Properties

        /// <summary>
        /// Null when the rendered tree has no LinkButton, so callers must check before using it.
        /// </summary>
        public Dictionary<Control, string> TriggerControls
        {
            get
            {
                return _triggerControls;
            }
        }

        #endregion Public Properties

        #region Public Event Handlers

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Only the first request fetches from Innovator; postbacks rebuild from the view-state
            // copy of the BOM XML.
            if (!IsPostBack)
            {
                string id = Request.QueryString["ID"];
                if (!string.IsNullOrEmpty(id))
                {
                    this.CurrentItem = IomUtil.GetPart(id);
                    string structureXml = IomUtil.GetPartBOM(id);
                    this.hdnCurrentStructureXml.Value = structureXml;
                    // Without this copy TransformStructureXml would find nothing on postback and
                    // show "No item specified".
                    this.ViewState["CurrentStructureXml"] = structureXml;
                }
            }

            // Order matters: the tree must be rebuilt on every request, postbacks included, before
            // its LinkButtons can be wired, and Click handlers attached here still run because
            // click events are raised after Load.
            this.TransformStructureXml();

            this.ManageDynamicControls(this.lblStructure.Controls);

            this.RestoreTreeState();
        }

        protected void OnCreateSite(object sender, EventArgs e)
        {
            string itemId = string.Empty;
            string itemNo = string.Empty;
            string rev = string.Empty;
            string urlThumbnail = string.Empty;
            string siteName = string.Empty;

            // The SPWeb returned by GetWorkspace is disposed by this using block;
            // Response.Redirect ends the request by aborting the thread, and the block still
            // disposes the site.
            using (SPWeb mySite = GetWorkspace(out itemId, out itemNo, out rev, out urlThumbnail, out siteName))
            {
                // Null means no current item or no id node in its XML.
                if (mySite != null)
                {
                    this.RecordWorkspace(mySite, itemNo, rev, urlThumbnail);

                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("url_workspace", siteName);
                    Dictionary<string, string> attrs = new Dictionary<string, string>();
                    attrs.Add("version", "0");
                    // Stores the workspace name on the part through the EditReleasedPart action,
                    // with the version attribute set to "0".
                    IomUtil.UpdatePart(itemId, props, attrs);

                    Aras.IOM.Innovator innovator = IomUtil.GetIomInstance();

                    // For item "P-100" at revision "A", siteName is "P-100 - Rev A" and the report
                    // goes to "{site}/Shared Documents/Summary Report of Part_P-100 - Rev A.xlsx".
                    string destUrl = mySite.Url + "/Shared Documents/Summary Report of Part_" + siteName + ".xlsx";
                    UploadExcelFile(innovator, itemId, destUrl, SPContext.Current.Site.Url);
                    IomUtil.ReleaseIomInstance(innovator);

                    Response.Redirect(mySite.Url);
                }
            }
        }

        protected void OnInitChangeRequest(object sender, EventArgs e)
        {
            // Reads the posted hidden field rather than view state; an empty field or a missing id
            // node makes the click do nothing.
            if (!string.IsNullOrEmpty(this.hdnCurrentItem.Value))
            {
                XPathDocument soap = new XPathDocument(new StringReader(this.hdnCurrentItem.Value));
                XPathNavigator nav = soap.CreateNavigator();
                XmlNamespaceManager manager = new XmlNamespaceManager(nav.NameTable);
                manager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");

                XPathNavigator idNode = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/id", manager);
                if (idNode == null)
                {
                    return;
                }

                string id = idNode.Value;
                string keyed_name = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/owned_by_id/@keyed_name", manager).Value;
                string itemNo = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/item_number", manager).Value;

                // The web URL fills the form server path, the template location and the return
                // Source page; the part id, owner keyed name and item number travel as ID, Owner
                // and PartNo.
                string url = string.Format("{0}/_layouts/FormServer.aspx?XsnLocation={1}/FormServerTemplates/Change Request.xsn&Source={2}/SitePages/Home.aspx&DefaultItemOpen=1&ID={3}&Owner={4}&PartNo={5}", SPContext.Current.Web.Url, SPContext.Current.Web.Url, SPContext.Current.Web.Url, id, keyed_name, itemNo);

                Response.Redirect(url);
            }
        }

        protected void OnItemSelect(object sender, EventArgs e)
        {
            LinkButton lb = sender as LinkButton;

            if (lb != null)
            {
                // The previous selection is found by the client ID saved in the hidden field, so
                // only one button is bold at a time.
                LinkButton previousSelection = ControlUtil.FindControlRecursivelyByClientId(this.lblStructure, this.hdnSelectedClientId.Value) as LinkButton;
                if (previousSelection != null)
                {
                    previousSelection.Style["font-weight"] = "normal";
                }

                lb.Style["font-weight"] = "bold";

                this.hdnSelectedClientId.Value = lb.ClientID;

                // The button's CommandArgument is used as the part ID.
                this.CurrentItem = IomUtil.GetPart(lb.CommandArgument);
            }
        }

        #endregion Public Event Handlers
        
        #region Private Functions
       
        /// <summary>
        /// Gets a list by its title
        /// </summary>
        /// 
        /// <param name="web">The SPWeb where search for the list</param>
        /// <param name="title">The title of the list to search for</param>
        /// 
        /// <returns>A list or null if no list found</returns>
        private SPList GetList(SPWeb web, string title)
        {
            // Searches the lists of the request's current web and returns the first whose title
            // matches case-insensitively.
            foreach (SPList list in SPContext.Current.Web.Lists)
            {
                if (list.Title.Equals(title, StringComparison.OrdinalIgnoreCase))
                {
                    return list;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a workspace for the current part item
        /// If there is no existing one it will be created
        /// </summary>
        /// <returns>An SPWeb</returns>
        private SPWeb GetWorkspace(out string id, out string itemNo, out string rev, out string urlThumbnail, out string siteName)
        {
            // The out values are set first so they are defined on every early return.
            id = string.Empty;
            itemNo = string.Empty;
            rev = string.Empty;
            siteName = string.Empty;
            urlThumbnail = string.Empty;

            // Null when nothing is selected or the XML has no id node; in any other case an SPWeb
            // is returned or an exception thrown.
            if (string.IsNullOrEmpty(this.CurrentItem))
            {
                return null;
            }

            XPathDocument soap = new XPathDocument(new StringReader(this.CurrentItem));
            XPathNavigator nav = soap.CreateNavigator();
            XmlNamespaceManager manager = new XmlNamespaceManager(nav.NameTable);
            manager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");

            XPathNavigator idNode = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/id", manager);
            if (idNode == null)
            {
                return null;
            }

            id = idNode.Value;
            itemNo = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/item_number", manager).Value;
            rev = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/major_rev", manager).Value;
            if (nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/url_thumbnail", manager) != null)
            {
                urlThumbnail = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/url_thumbnail", manager).Value;
                // Same join as in the viewer: a leading slash is kept, otherwise one is added
                // between the web URL and the path.
                if (!string.IsNullOrEmpty(urlThumbnail))
                {
                    if (urlThumbnail.StartsWith("/"))
                    {
                        urlThumbnail = string.Format("{0}{1}", SPContext.Current.Web.Url, urlThumbnail);
                    }
                    else
                    {
                        urlThumbnail = string.Format("{0}/{1}", SPContext.Current.Web.Url, urlThumbnail);
                    }
                }
            }

            // Used both as the sub-site URL segment and as its title, e.g. "P-100 - Rev A".
            siteName = string.Format("{0} - Rev {1}", itemNo, rev);

            // The indexer returns an SPWeb object even when no such site exists, so Exists
            // decides; the unused object is disposed.
            SPWeb existingSite = SPContext.Current.Web.Webs[siteName];
            if (existingSite.Exists)
            {
                return existingSite;
            }
            existingSite.Dispose();

            // 1033 is the English (United States) locale ID, used both to list templates and to
            // create the web.
            uint localeId = 1033;
            SPWebTemplateCollection webTemplates = SPContext.Current.Site.GetWebTemplates(localeId);
            foreach (SPWebTemplate template in webTemplates)
            {
                // Only the first template titled "Part Workspace" is used; if none matches, the
                // throw at the end is reached.
                if (template.Title.Equals("Part Workspace", StringComparison.OrdinalIgnoreCase))
                {
                    Guid newSiteId = Guid.Empty;
                    string newSiteName = siteName;

                    // Creation runs with elevated privileges, so the site is reopened by ID inside
                    // the delegate; objects taken from SPContext keep the current user's rights.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        using (SPSite parentSite = new SPSite(SPContext.Current.Site.ID))
                        {
                            using (SPWeb parentWeb = parentSite.OpenWeb())
                            {
                                parentWeb.AllowUnsafeUpdates = true;

                                // Arguments are URL segment, title, empty description, locale,
                                // template, no unique permissions and no conversion of an existing
                                // folder.
                                SPWeb web = parentWeb.Webs.Add(
                                    newSiteName,
                                    newSiteName,
                                    string.Empty,
                                    localeId,
                                    template,
                                    false,
                                    false);

                                // Only the ID leaves the delegate because the elevated objects are
                                // disposed when it returns.
                                newSiteId = web.ID;

                                web.Dispose();
                            }
                        }
                    });

                    // Reopened through the user's context web; the caller owns and disposes the
                    // returned SPWeb.
                    return SPContext.Current.Web.Webs[newSiteId];
                }
            }
            throw new ArgumentException("'Part Workspace' template not found.");
        }

        /// <summary>
        /// Iterates through a controls collection recursively and finds each 
        /// LinkButton control
        /// 
        /// When one is found attach an event handler and add it to the set of trigger controls
        /// </summary>
        /// <param name="controls">A collecction of controls to process</param>
        private void ManageDynamicControls(ControlCollection controls)
        {
            // Depth-first: children of a LinkButton are not searched, every other control's
            // children are.
            for (int i = 0; i < controls.Count; i++)
            {
                LinkButton lb = controls[i] as LinkButton;

                if (lb != null)
                {
                    // add an event handler
                    lb.Click += new EventHandler(this.OnItemSelect);

                    // On the first request the first LinkButton met in this depth-first order
                    // becomes the selection.
                    if (!IsPostBack && string.IsNullOrEmpty(this.hdnSelectedClientId.Value))
                    {
                        this.hdnSelectedClientId.Value = lb.ClientID;
                    }

                    // Relies on the tree being rebuilt identically on each request so client IDs
                    // match across postbacks.
                    if (lb.ClientID.Equals(this.hdnSelectedClientId.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        lb.Style["font-weight"] = "bold";
                    }
                    else
                    {
                        lb.Style["font-weight"] = "normal";
                    }

                    if (_triggerControls == null)
                    {
                        _triggerControls = new Dictionary<Control, string>();
                    }

                    _triggerControls.Add(lb, "ItemSelectionChanged");
                }
                else
                {
                    ManageDynamicControls(controls[i].Controls);
                }
            }
        }

        /// <summary>
        /// Maintains a list of workspaces
        /// If one exists with the same values then it is not recorded again
        /// </summary>
        /// <param name="web">The workspace to record</param>
        /// <param name="itemNo">The item number of the part</param>
        /// <param name="rev">The revision of the part</param>
        /// <param name="urlThumbnail">The thumbnail url of the part</param>
        private void RecordWorkspace(SPWeb web, string itemNo, string rev, string urlThumbnail)
        {
            // create a new list "Workpaces"
            SPList workspacesList = GetList(SPContext.Current.Web, "Workspaces");

            // The first call creates and configures the list: four fields, image display for
            // Thumbnail, a Quick Launch entry and a default view with exactly those columns.
            if (workspacesList == null)
            {
                Guid listId = SPContext.Current.Web.Lists.Add("Workspaces", "Represents a list of all Innovator part-centric workspaces", SPContext.Current.Web.ListTemplates["Custom List"]);
                workspacesList = SPContext.Current.Web.Lists[listId];

                // add necessary fields
                workspacesList.Fields.Add("ItemNumber", SPFieldType.Text, true);
                workspacesList.Fields.Add("Revision", SPFieldType.Text, true);
                workspacesList.Fields.Add("SiteUrl", SPFieldType.URL, true);
                // Thumbnail is the only optional field, since a part may have no thumbnail.
                workspacesList.Fields.Add("Thumbnail", SPFieldType.URL, false);
                
                // show the thumbnail as a picture
                SPFieldUrl thumbnailField = workspacesList.Fields["Thumbnail"] as SPFieldUrl;
                thumbnailField.DisplayFormat = SPUrlFieldFormatType.Image;
                thumbnailField.Update();

                workspacesList.OnQuickLaunch = true;

                workspacesList.Update();

                // make the columns that we want to see
                SPView view = workspacesList.DefaultView;
                // The default view's columns are cleared first so only the four added below show.
                view.ViewFields.DeleteAll();
                view.ViewFields.Add("ItemNumber");
                view.ViewFields.Add("Revision");
                view.ViewFields.Add("SiteUrl");
                view.ViewFields.Add("Thumbnail");
                view.Update();
            }

            // URL field values read back as "url, description", so the match string repeats the
            // URL, e.g. "{siteUrl}, {siteUrl}"; a stored item whose description differs from its
            // URL would not match.
            string newListItemSiteUrl = string.Format("{0}, {1}", web.Url, web.Url);
            bool exists = false;
            foreach (SPListItem workspace in workspacesList.Items)
            {
                if (workspace["SiteUrl"].ToString().Equals(newListItemSiteUrl, StringComparison.OrdinalIgnoreCase))
                {
                    exists = true;
                    break;
                }
            }

            // Adds an item only when no existing SiteUrl matches, so repeated clicks on the same
            // part leave one entry.
            if (!exists)
            {
                SPListItem item = workspacesList.AddItem();

                item["ItemNumber"] = itemNo;
                item["Revision"] = rev;
                item["SiteUrl"] = web.Url;
                item["Thumbnail"] = urlThumbnail;

                item.Update();
            }
        }

        /// <summary>
        /// Restores the collapsed nodes from a previous state
        /// </summary>
        private void RestoreTreeState()
        {
            StringBuilder sb = new StringBuilder();
            // The hidden field holds a comma-separated list; empty entries, such as one after a
            // trailing comma, are skipped.
            string[] collNodes = this.hdnCollapsedIds.Value.Split(',');

            foreach (string node in collNodes)
            {
                if (!string.IsNullOrEmpty(node))
                {
                    // The first three characters of each entry are dropped; the rest is the suffix
                    // shared by the div and img elements, e.g. "abc17" targets div17 and img17; an
                    // entry shorter than three characters throws.
                    string id = node.Substring(3);
                    sb.AppendLine(string.Format("document.getElementById('div{0}').style.display = 'none';", id));
                    sb.AppendLine(string.Format("document.getElementById('img{0}').src = '/_layouts/images/Fenromex.SP.Innovator.WebParts/Expand8x8.png';", id));
                }
            }

            if (sb.Length > 0)
            {
                // Registered only when something is collapsed; the fixed key means one such script
                // per page for this control type.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "RestoreTreeState", sb.ToString(), true);
            }
        }

        /// <summary>
        /// Transforms the structure XML into controls of the structure label
        /// </summary>
        private void TransformStructureXml()
        {
            string structureXml = this.ViewState["CurrentStructureXml"] as string;

            // Both a first request without an ID and a postback with nothing stored end here.
            if (string.IsNullOrEmpty(structureXml))
            {
                this.lblStructure.Text = "No item specified";
                return;
            }

            XPathDocument soapData = new XPathDocument(new StringReader(structureXml));

            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(Request.MapPath("/_layouts/Fenromex.SP.Innovator.WebParts/Structure.xslt"));

            StringWriter sw = new StringWriter();
            // No XSLT arguments are passed; the output is ASP.NET markup as text.
            xslt.Transform(soapData, null, sw);
            string output = sw.ToString();
            
            // remove dummy asp namespace placeholder
            // required for the XslCompiledTransform engine to parse correctly
            // causes an error in the parser for ASP.NET controls
            // (the 'asp' namespace does not exist)
            output = output.Replace("xmlns:asp=\"remove\"", string.Empty);

            // ParseControl turns the markup, including asp: tags, into live server controls, which
            // ManageDynamicControls then finds under lblStructure.
            Control newControl = this.ParseControl(output);
            this.lblStructure.Controls.Add(newControl);
        }

        private void UploadExcelFile(Aras.IOM.Innovator innovator, string id, string destUrl, string rootUrl)
        {
            // FileExists returns bool?, and == false is true only for a false value, so a report
            // is built only when the target is known to be missing.
            if (FileExists(destUrl) == false)
            {
                Stream stm;
                string outputname = "";

                // May be null when the part has no thumbnail or the file is absent.
                System.Drawing.Image image = GetPartThumbnailImage(rootUrl);
                
                List<SectionContent> sectionContents=new List<SectionContent>();

                // The change-request section is added only when matching items exist.
                CRSectionContent crSection = GetChangeRequests(id, rootUrl);
                if (crSection != null)
                    sectionContents.Add(crSection);

                // The generator fills stm with the workbook; outputname is passed by reference and
                // not used afterwards.
                ExcelReportGenerator.Generate(innovator, id, image, ref outputname, out stm, sectionContents, true);
                
                UploadStream(stm, destUrl);
            }
        }

        /// <summary>
        /// Returns the raw url_thumbnail value; GetPartThumbnailImage adds the root URL to it.
        /// </summary>
        private string GetPartThumbnailUrl()
        {
            if (string.IsNullOrEmpty(this.CurrentItem))
                return string.Empty;

            XPathDocument soap = new XPathDocument(new StringReader(this.CurrentItem));
            XPathNavigator nav = soap.CreateNavigator();
            XmlNamespaceManager manager = new XmlNamespaceManager(nav.NameTable);
            manager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");

            XPathNavigator thumbnailNode = nav.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/url_thumbnail", manager);
            if (thumbnailNode == null)
                return string.Empty;

            return thumbnailNode.Value;
        }

        private System.Drawing.Image GetPartThumbnailImage(string rootUrl)
        {
            System.Drawing.Image image = null;
            string thumbnailUrl = GetPartThumbnailUrl();

            if (!String.IsNullOrEmpty(thumbnailUrl))
            {
                // Joins with a single slash, e.g. root {site} and "img/p.png" give
                // "{site}/img/p.png".
                string fullThumbnailUrl = rootUrl + (thumbnailUrl.StartsWith("/") ? "" : "/") + thumbnailUrl;

                // Opening SPSite on the file's full URL resolves the site collection and web that
                // hold it.
                using (SPSite partSpSite = new SPSite(fullThumbnailUrl))
                using (SPWeb partSpWeb = partSpSite.OpenWeb())
                {
                    SPFile file = partSpWeb.GetFile(fullThumbnailUrl);

                    if (file.Exists)
                    {
                        byte[] binary = file.OpenBinary();
                        if (binary != null && binary.Length > 0)
                        {
                            MemoryStream memory = new MemoryStream(binary);
                            // The MemoryStream is not disposed because System.Drawing needs the
                            // source stream kept open for the image's lifetime.
                            image = System.Drawing.Image.FromStream(memory);
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Opens the site and web that contain destUrl and reports whether a file exists there.
        /// </summary>
        bool? FileExists(string destUrl)
        {
            bool? result = null;

            using (SPSite destSpSite = new SPSite(destUrl))
            using (SPWeb destSpWeb = destSpSite.OpenWeb())
            {
                result = destSpWeb.GetFile(destUrl).Exists;
            }

            return result;
        }

        void UploadStream(Stream stream, string destUrl)
        {
            if (stream != null)
            {
                // The stream must be a MemoryStream; any other type makes this cast throw.
                byte[] fileBytes = ((MemoryStream)stream).ToArray();

                using (SPSite destSpSite = new SPSite(destUrl))
                using (SPWeb destSpWeb = destSpSite.OpenWeb())
                {
                    // Existence is checked again here, so an already uploaded report is never
                    // overwritten.
                    if (!destSpWeb.GetFile(destUrl).Exists)
                    {
                        EnsureParentFolder(destSpWeb, destUrl);

                        destSpWeb.Files.Add(destUrl, fileBytes);
                    }
                }
            }
        }

        string EnsureParentFolder(SPWeb parentSite, string destUrl)
        {
            // Reduces destUrl to the web-relative file URL before splitting off its folder path.
            destUrl = parentSite.GetFile(destUrl).Url;
            int lastIndex = destUrl.LastIndexOf("/");
            string parentFile = string.Empty;
            if (lastIndex > -1)
            {
                parentFile = destUrl.Substring(0, lastIndex);
                SPFolder folder = parentSite.GetFolder(parentFile);
                if (!folder.Exists)
                {
                    SPFolder lastFolder = parentSite.RootFolder;
                    // Creates every segment from the web's root folder down, e.g. "Shared
                    // Documents/Reports" adds "Shared Documents" and then "Reports" inside it.
                    string[] folders = parentFile.Split('/');
                    foreach (string folderName in folders)
                    {
                        lastFolder = lastFolder.SubFolders.Add(folderName);
                    }
                }
            }

            return parentFile;
        }

        SPListItemCollection GetChangeRequestsSPListItems(string partID)
        {
            SPListItemCollection result = null;

            // the items are read after this returns: the request's own site, which SharePoint disposes, keeps them valid
            SPList myList = SPContext.Current.Site.RootWeb.Lists["Change Requests"];

            SPQuery spquery = new SPQuery();
            // CAML equality on the internal name of the "Part Id" field, with the ID XML-escaped
            // so it stays a text value.
            string myIDQuery = string.Format("<Where><Eq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Eq></Where>", myList.Fields["Part Id"].InternalName, System.Security.SecurityElement.Escape(partID));
            spquery.Query = myIDQuery;
            try
            {
                result = myList.GetItems(spquery);
            }
            catch (Exception spex)
            {
                // A bare throw rethrows with the original stack trace.
                throw;
            }

            return result;
        }

        CRSectionContent GetChangeRequestsSection(SPListItemCollection crListItems, string rootUrl)
        {
            CRSectionContent result = null;

            // Returns null for a null or empty collection, so the report then gets no
            // change-request section.
            if (crListItems != null && crListItems.Count > 0)
            {
                result = new CRSectionContent();

                DateTime? created;
                DateTime parsedCreated;

                string Ownerstr = string.Empty;
                string description = string.Empty;
                string workflowname = string.Empty;

                // A separate site opened on rootUrl is used only to look up field internal names,
                // and the finally block disposes it.
                SPSite mySite = new SPSite(rootUrl);
                try
                {
                    SPList myList = mySite.RootWeb.Lists["Change Requests"];
                    foreach (SPListItem myItem in crListItems)
                    {
                        // Created is parsed from its formatted display text; a value that does not
                        // parse is passed on as null.
                        if (DateTime.TryParse(myItem.GetFormattedValue(myList.Fields["Created"].InternalName), out parsedCreated))
                            created = parsedCreated; 
                        else
                            created = null;

                        Ownerstr = myItem.GetFormattedValue(myList.Fields["Owner"].InternalName);
                        description = myItem.GetFormattedValue(myList.Fields["Description"].InternalName);
                        workflowname = myItem.GetFormattedValue(myList.Fields["Change Request Workflow"].InternalName);
                        
                        result.AddCRItem(created, Ownerstr, description, workflowname);
                    }

                }
                finally
                {
                    if (mySite != null)
                        mySite.Dispose();
                }
            }

            return result;
        }

        CRSectionContent GetChangeRequests(string partID, string rootUrl)
        {
            CRSectionContent result = null;

            SPListItemCollection myColl = GetChangeRequestsSPListItems(partID);
            
            // Combines the two steps: query the list by part ID, then turn the items into a report
            // section.
            if (myColl != null)
                result = GetChangeRequestsSection(myColl, rootUrl);
            
            return result;
        }
        #endregion Private Functions

    }
}
