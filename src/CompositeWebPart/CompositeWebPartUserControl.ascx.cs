/*
 * This user control shows one part in tabs: attributes, documents, change orders, tasks and
 * geometry. Setting Data starts a refresh in three steps: SetCurrentItemId resolves the item id,
 * SetCurrentXml refetches XML only when the id or tab changed, and HandleData turns that XML into
 * controls. Tab state, item id and connection settings live in hidden fields, and the fetched XML
 * lives in ViewState, so all of them survive postbacks. The tab click handler marks a display
 * change that the next Data assignment acts on.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using System.Xml.Xsl;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Fenromex.SP.Innovator.WebParts.Utils;
using System.Xml;

namespace Fenromex.SP.Innovator.WebParts.CompositeWebPart
{
    /// <summary>
    /// These are the tab names, stored by name (ToString) in hdnCurrentDisplayState. Reports pairs
    /// with btnChangeOrders and ChangeOrders.xslt.
    /// </summary>
    public enum DisplayState
    {
        Attributes,
        Documents,
        Reports,
        Tasks,
        Geometry
    }

    public partial class CompositeWebPartUserControl : UserControl
    {
        /// <summary>
        /// Set by the tab click handler during this request so that SetCurrentXml fetches data for
        /// the newly chosen tab.
        /// </summary>
        private bool _isDisplayChange = false;
        /// <summary>
        /// Set when SetCurrentItemId sees an id different from the stored one, which also forces a
        /// refetch.
        /// </summary>
        private bool _isNewId = false;
        private IStructureData _data = null;

        /// <summary>
        /// Raw XML for the active tab, kept in ViewState so it can be reused when neither the item
        /// nor the tab changed. A missing value reads as an empty string.
        /// </summary>
        private string CurrentXml
        {
            get
            {
                return this.ViewState["CurrentXml"] as string ?? string.Empty;
            }
            set
            {
                this.ViewState["CurrentXml"] = value;
                // Mirrors the same XML into a hidden field so the rendered page carries it as
                // well.
                this.hdnCurrentXml.Value = value;
            }
        }

        public IStructureData Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.SetCurrentItemId();
                this.SetCurrentXml();

                // The Geometry tab stores no XML, because SetCurrentXml empties it. It is
                // therefore exempt from the "No records found" check and still reaches HandleData
                // to load the viewer.
                if (string.IsNullOrEmpty(this.CurrentXml) && this.hdnCurrentDisplayState.Value != DisplayState.Geometry.ToString())
                {
                    this.lblData.Controls.Clear();
                    this.lblData.Text = "No records found";
                }
                else
                {
                    this.HandleData();
                }
            }
        }

        protected void OnCompositeDisplayChange(object sender, EventArgs e)
        {
            LinkButton button = sender as LinkButton;

            // Tab clicks are ignored until an item id is known, because without one there is
            // nothing to show.
            if (button != null && !string.IsNullOrEmpty(this.hdnCurrentItemId.Value))
            {
                // Must run before PersistDisplayState, because it reads the previous state from
                // the hidden field to find which tab to deactivate.
                this.ResetTabStyles();

                this.PersistDisplayState(button);

                button.CssClass = "tabActive";
                _isDisplayChange = true;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Defaults are set only on the first request. On postbacks the hidden fields come back
            // from the form with their current values.
            if (!this.IsPostBack)
            {
                this.hdnCurrentDisplayState.Value = DisplayState.Attributes.ToString();
                this.hdnInnovatorDatabaseName.Value = Settings.InnovatorDatabaseName;
                this.hdnInnovatorUserName.Value = Settings.InnovatorUserName;
                this.hdnInnovatorServerUrl.Value = Settings.InnovatorServerUrl;
                this.btnAttributes.CssClass = "tabActive";
            }
        }

        /// <summary>
        /// Every XML string parsed here goes through this reader. DTDs are skipped and no resolver
        /// is set, so external references are not fetched.
        /// </summary>
        private static XmlReader CreateXmlReader(string xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            return XmlReader.Create(new StringReader(xml), settings);
        }

        /// <summary>
        /// Picks one stylesheet from the layouts folder per tab, transforms CurrentXml with it and
        /// parses the result into live controls placed in lblData.
        /// </summary>
        private void HandleData()
        {
            string xslFile = string.Empty;

            if (this.hdnCurrentDisplayState.Value == DisplayState.Attributes.ToString())
                xslFile = this.Page.Request.MapPath(@"/_layouts/Fenromex.SP.Innovator.WebParts/Attributes.xslt");
            else if (this.hdnCurrentDisplayState.Value == DisplayState.Documents.ToString())
                xslFile = this.Page.Request.MapPath(@"/_layouts/Fenromex.SP.Innovator.WebParts/Documents.xslt");
            else if (this.hdnCurrentDisplayState.Value == DisplayState.Reports.ToString())
                xslFile = this.Page.Request.MapPath(@"/_layouts/Fenromex.SP.Innovator.WebParts/ChangeOrders.xslt");
            else if (this.hdnCurrentDisplayState.Value == DisplayState.Tasks.ToString())
                xslFile = this.Page.Request.MapPath(@"/_layouts/Fenromex.SP.Innovator.WebParts/Tasks.xslt");
            else if (this.hdnCurrentDisplayState.Value == DisplayState.Geometry.ToString())
            {
                // Geometry skips XSLT entirely. A viewer control is loaded, given the same
                // connection data, and becomes the only content of lblData.
                string path = "~/_CONTROLTEMPLATES/Fenromex.SP.Innovator.WebParts/CompositeWebPart/ViewerWebPartUserControl.ascx";
                ViewerWebPartUserControl control = this.Page.LoadControl(path) as ViewerWebPartUserControl;
                control.Data = _data;
                this.lblData.Text = string.Empty;
                this.lblData.Controls.Clear();
                this.lblData.Controls.Add(control);
                return;
            }
                
            // An unrecognised state leaves xslFile empty, so lblData keeps whatever it showed
            // before.
            if (!string.IsNullOrEmpty(xslFile))
            {
                // Load up the raw data (the results from the aras data service request)
                XPathDocument data = new XPathDocument(CreateXmlReader(this.CurrentXml));

                // Compile the stylesheet
                XslCompiledTransform tran = new XslCompiledTransform();
                // The stylesheet is loaded and compiled again on every call.
                tran.Load(xslFile);

                // Transform it
                StringWriter output = new StringWriter();
                tran.Transform(data, null, output);
                string finalUI = output.ToString();
                // The stylesheet output must declare the asp prefix to be well-formed XML. That
                // declaration is removed here so ParseControl receives ordinary asp: control
                // markup.
                finalUI = finalUI.Replace(@"xmlns:asp=""remove""", string.Empty);
                
                // Parse it
                Control datatable = this.Page.ParseControl(finalUI);
                // Both the text and the child controls are cleared so no output from the previous
                // tab or item remains.
                this.lblData.Text = string.Empty;
                this.lblData.Controls.Clear();
                this.lblData.Controls.Add(datatable);
            }
        }

        /// <summary>
        /// Maps the clicked button to a state by comparing control IDs. An unknown button leaves
        /// the state unchanged.
        /// </summary>
        private void PersistDisplayState(LinkButton button)
        {
            if (button.ID == this.btnAttributes.ID)
            {
                this.hdnCurrentDisplayState.Value = DisplayState.Attributes.ToString();
            }
            else if (button.ID == this.btnDocuments.ID)
            {
                this.hdnCurrentDisplayState.Value = DisplayState.Documents.ToString();
            }
            else if (button.ID == this.btnChangeOrders.ID)
            {
                this.hdnCurrentDisplayState.Value = DisplayState.Reports.ToString();
            }
            else if (button.ID == this.btnTasks.ID)
            {
                this.hdnCurrentDisplayState.Value = DisplayState.Tasks.ToString();
            }
            else if (button.ID == this.btnGeometry.ID)
            {
                this.hdnCurrentDisplayState.Value = DisplayState.Geometry.ToString();
            }
        }

        /// <summary>
        /// Deactivates only the button of the current state. The caller then styles the newly
        /// clicked button as active.
        /// </summary>
        private void ResetTabStyles() 
        {
            if (this.hdnCurrentDisplayState.Value == DisplayState.Attributes.ToString())
            {
                this.btnAttributes.CssClass = "tabNonActive";
            }
            else if (this.hdnCurrentDisplayState.Value == DisplayState.Documents.ToString())
            {
                this.btnDocuments.CssClass = "tabNonActive";
            }
            else if (this.hdnCurrentDisplayState.Value == DisplayState.Reports.ToString())
            {
                this.btnChangeOrders.CssClass = "tabNonActive";
            }
            else if (this.hdnCurrentDisplayState.Value == DisplayState.Tasks.ToString())
            {
                this.btnTasks.CssClass = "tabNonActive";
            }
            else if (this.hdnCurrentDisplayState.Value == DisplayState.Geometry.ToString())
            {
                this.btnGeometry.CssClass = "tabNonActive";
            }
        }

        /// <summary>
        /// Reads the part id and url_3d from the provider's SOAP response. It toggles the Geometry
        /// tab's visibility and flags _isNewId when the id differs from the stored one. With no
        /// data or empty XML it does nothing, so the previous id is kept.
        /// </summary>
        private void SetCurrentItemId()
        {
            if (_data != null && !string.IsNullOrEmpty(_data.CurrentItemXml))
            {
                XPathDocument data = new XPathDocument(CreateXmlReader(_data.CurrentItemXml));
                XPathNavigator navigator = data.CreateNavigator();
                XmlNamespaceManager nameManager = new XmlNamespaceManager(navigator.NameTable);
                // Envelope and Body sit in the SOAP namespace and need this prefix. Result and
                // Item are matched without a namespace.
                nameManager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");

                XPathNavigator idNode = navigator.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/id", nameManager);
                string idValue = idNode == null ? string.Empty : idNode.Value;
                string url3dValue = string.Empty;
                
                if (navigator.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/url_3d", nameManager) != null)
                    url3dValue = navigator.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item/url_3d", nameManager).Value;

                // Example: a part without url_3d while Geometry is active hides that tab and falls
                // back to Attributes. SetCurrentXml then fetches attribute data instead of leaving
                // the XML empty.
                if (string.IsNullOrEmpty(url3dValue))
                {
                    this.btnGeometry.Visible = false;

                    if (this.hdnCurrentDisplayState.Value == DisplayState.Geometry.ToString())
                    {
                        this.hdnCurrentDisplayState.Value = DisplayState.Attributes.ToString();
                        this.btnGeometry.CssClass = "tabNonActive";
                        this.btnAttributes.CssClass = "tabActive";
                    }
                }
                else
                {
                    this.btnGeometry.Visible = true;    
                }

                // A missing id node gives an empty id, which is also stored. Example: the stored
                // id is empty on first load and the response holds "X", so the id counts as new
                // and is saved.
                if (idValue != this.hdnCurrentItemId.Value)
                {
                    _isNewId = true;
                    this.hdnCurrentItemId.Value = idValue;
                }
            }
        }

        /// <summary>
        /// Refetches only when a flag was raised in this request. Otherwise the XML kept in
        /// ViewState is left as it is.
        /// </summary>
        private void SetCurrentXml()
        {
            if (_isDisplayChange || _isNewId)
            {
                if (!string.IsNullOrEmpty(this.hdnCurrentItemId.Value))
                {
                    if (string.IsNullOrEmpty(this.hdnCurrentDisplayState.Value))
                    {
                        this.hdnCurrentDisplayState.Value = DisplayState.Attributes.ToString();
                    }

                    if (hdnCurrentDisplayState.Value == DisplayState.Attributes.ToString())
                    {
                        // When connected, the Attributes tab reuses the provider's XML instead of
                        // calling IomUtil.GetPart.
                        if (_data != null)
                        {
                            this.CurrentXml = _data.CurrentItemXml;
                        }
                        else
                        {

                            this.CurrentXml = IomUtil.GetPart(this.hdnCurrentItemId.Value);
                        }
                    }
                    else if (this.hdnCurrentDisplayState.Value == DisplayState.Documents.ToString())
                    {
                        this.CurrentXml = IomUtil.GetPartDocuments(this.hdnCurrentItemId.Value);
                    }
                    else if (this.hdnCurrentDisplayState.Value == DisplayState.Reports.ToString())
                    {
                        this.CurrentXml = IomUtil.GetPartECOs(this.hdnCurrentItemId.Value);
                    }
                    else if (this.hdnCurrentDisplayState.Value == DisplayState.Tasks.ToString())
                    {
                        SPList changeRequestsList = SPContext.Current.Web.Lists["Change Requests"];
                        // Builds a CAML filter on the internal name of the "Part Id" field. The id
                        // is escaped so that characters such as & or < become XML entities and the
                        // query stays well-formed.
                        string query = string.Format("<Where><Eq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Eq></Where>", changeRequestsList.Fields["Part Id"].InternalName, System.Security.SecurityElement.Escape(this.hdnCurrentItemId.Value));
                        SPQuery spQuery = new SPQuery();
                        spQuery.Query = query;
                        // The XML of the matching list items becomes the input for Tasks.xslt.
                        this.CurrentXml = changeRequestsList.GetItems(spQuery).Xml;
                    }
                    else if (this.hdnCurrentDisplayState.Value == DisplayState.Geometry.ToString())
                    {
                        this.CurrentXml = string.Empty;
                    }
                }
                else
                {
                    // Without an item id the XML is cleared, so the Data setter shows "No records
                    // found" unless the Geometry tab is active.
                    this.CurrentXml = string.Empty;
                }
            }
        }
    }
}
