public partial class go_system_index
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl sysinfo;
}
