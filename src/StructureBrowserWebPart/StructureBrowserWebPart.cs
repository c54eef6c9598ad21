/*
 * This provider web part hosts the structure browser user control in an UpdatePanel and exposes
 * itself through the connection as IStructureData. A consumer reads values live on each access.
 * The current item XML comes from a hidden field found anywhere on the page, and the trigger map
 * is taken from the user control created in CreateChildControls.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;
using Fenromex.SP.Innovator.WebParts.Utils;

namespace Fenromex.SP.Innovator.WebParts.StructureBrowserWebPart
{
    [ToolboxItemAttribute(false)]
    public class StructureBrowserWebPart : WebPart, IStructureData
    {
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/Fenromex.SP.Innovator.WebParts/StructureBrowserWebPart/StructureBrowserWebPartUserControl.ascx";
        private StructureBrowserWebPartUserControl _control = null;
        private UpdatePanel _updatePanel = null;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            _control = this.Page.LoadControl(_ascxPath) as StructureBrowserWebPartUserControl;

            _updatePanel = new UpdatePanel();
            _updatePanel.ContentTemplateContainer.Controls.Add(_control);
            this.Controls.Add(_updatePanel);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
        }

        public string CurrentItemXml
        {
            get
            {
                // The whole page is searched, not just this part, for a control whose ID matches
                // case-insensitively, and the first depth-first match wins. If no matching
                // HiddenField is found, an empty string is returned.
                HiddenField hdnCurrentItem = ControlUtil.FindControlRecursivelyById(this.Page, "hdnCurrentItem") as HiddenField;

                if (hdnCurrentItem != null)
                    return hdnCurrentItem.Value;

                return string.Empty;
            }
        }

        public Dictionary<Control, string> TriggerControls
        {
            get
            {
                // The dictionary comes straight from the user control, so any changes made to it
                // show in the consumer.
                return _control.TriggerControls;
            }
        }

        [ConnectionProvider("Structure Browser")]
        public IStructureData GetStructureData()
        {
            // Returning the part itself means the consumer always sees current values, not a
            // snapshot.
            return this;
        }
    }
}
