namespace ESWebService
{
  public partial class Application
  {
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl appIframe;
  }
}
