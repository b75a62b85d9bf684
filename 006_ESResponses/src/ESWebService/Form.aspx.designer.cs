namespace ESWebService
{
    public partial class Form
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl previewIframe;
    }
}
