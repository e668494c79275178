/*
 * Guards the entry page: only a power value of exactly "0" writes a message, and any setup value
 * other than "1" redirects to setup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class go_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {



        if (tools.getWebConfigKeyContent("power") == "0")
        {
            tools.writeMessage("系统关闭");
        }
        if (tools.getWebConfigKeyContent("setup") != "1")
        {
            Response.Redirect("setup/default.aspx");
        }

    }
}
