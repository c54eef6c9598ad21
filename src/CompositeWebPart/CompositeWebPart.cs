/*
 * This consumer web part hosts the composite user control inside an UpdatePanel. It receives
 * IStructureData from a connected provider and forwards it to the control. When rendering, it
 * turns the provider's TriggerControls map (control to event name) into asynchronous postback
 * triggers so those controls refresh the panel.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebControls;

namespace Fenromex.SP.Innovator.WebParts.CompositeWebPart
{
    [ToolboxItemAttribute(false)]
    public class CompositeWebPart : WebPart
    {
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/Fenromex.SP.Innovator.WebParts/CompositeWebPart/CompositeWebPartUserControl.ascx";
        private CompositeWebPartUserControl _control = null;
        private UpdatePanel _updatePanel = null;
        private IStructureData _data = null;
        
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            _control = Page.LoadControl(_ascxPath) as CompositeWebPartUserControl;

            // The connection data may arrive before the control exists; in that case it is stored
            // in _data and applied here.
            if (_data != null)
            {
                _control.Data = _data;
            }

            _updatePanel = new UpdatePanel();
            _updatePanel.ContentTemplateContainer.Controls.Add(_control);
            this.Controls.Add(_updatePanel);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (_data != null && _data.TriggerControls != null)
            {
                // Each dictionary key becomes one trigger, with the dictionary value used as the
                // event name.
                foreach (Control control in _data.TriggerControls.Keys)
                {
                    AsyncPostBackTrigger asyncTrigger = new AsyncPostBackTrigger();
                    asyncTrigger.ControlID = control.ID;
                    asyncTrigger.EventName = _data.TriggerControls[control];

                    _updatePanel.Triggers.Add(asyncTrigger);
                }
            }

            base.RenderContents(writer);
        }

        [ConnectionConsumer("Composite Data")]
        public void SynchData(IStructureData data)
        {
            _data = data;

            // If the control already exists, the new data is pushed at once, which makes the
            // control refresh.
            if (_control != null)
            {
                _control.Data = _data;
            }
        }
    }
}
