namespace Fenromex.SP.Innovator.WebParts.CompositeWebPart
{
    public partial class CompositeWebPartUserControl
    {
        protected global::System.Web.UI.WebControls.HiddenField hdnCurrentDisplayState;
        protected global::System.Web.UI.WebControls.HiddenField hdnCurrentItemId;
        protected global::System.Web.UI.WebControls.HiddenField hdnCurrentXml;
        protected global::System.Web.UI.WebControls.HiddenField hdnInnovatorDatabaseName;
        protected global::System.Web.UI.WebControls.HiddenField hdnInnovatorPassword;
        protected global::System.Web.UI.WebControls.HiddenField hdnInnovatorServerUrl;
        protected global::System.Web.UI.WebControls.HiddenField hdnInnovatorUserName;
        protected global::System.Web.UI.WebControls.LinkButton btnAttributes;
        protected global::System.Web.UI.WebControls.LinkButton btnDocuments;
        protected global::System.Web.UI.WebControls.LinkButton btnChangeOrders;
        protected global::System.Web.UI.WebControls.LinkButton btnTasks;
        protected global::System.Web.UI.WebControls.LinkButton btnGeometry;
        protected global::System.Web.UI.WebControls.Label lblData;
    }
}
