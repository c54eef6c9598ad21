namespace Fenromex.SP.Innovator.WebParts.StructureBrowserWebPart
{
    public partial class StructureBrowserWebPartUserControl
    {
        protected global::System.Web.UI.WebControls.HiddenField hdnCollapsedIds;

        protected global::System.Web.UI.WebControls.HiddenField hdnCurrentItem;

        protected global::System.Web.UI.WebControls.HiddenField hdnCurrentStructureXml;

        protected global::System.Web.UI.WebControls.HiddenField hdnSelectedClientId;

        protected global::System.Web.UI.WebControls.Label lblStructure;
    }
}
