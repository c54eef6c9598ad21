namespace Fenromex.SP.Innovator.WebParts.CompositeWebPart
{
    public partial class ViewerWebPartUserControl
    {
        protected global::System.Web.UI.WebControls.HiddenField hdnId;

        protected global::System.Web.UI.WebControls.HiddenField hdnMarkup;

        protected global::System.Web.UI.WebControls.HiddenField hdnUrl3d;
    }
}
