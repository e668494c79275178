/*
 * Fills the footer's aboutinfo element with the product caption, the "version" value from
 * web.config and a clearing div.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
public partial class go_bottom : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        aboutinfo.InnerHtml = "工资查查独立版V" + tools.getWebConfigKeyContent("version") + "<div style='clear:both'></div>";
    }
}
