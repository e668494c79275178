public partial class go_bottom
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl aboutinfo;
}
