/*
 * Hands the reg setting to the setup page as a script snippet: a reg value of 1 gives $reg=1;.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using LitJson;
using System.Web.Configuration;

using System.Security.Cryptography;
using System.Data.SqlClient;

public partial class go_setup_Default : System.Web.UI.Page
{

    public string js = "";

    protected void Page_Load(object sender, EventArgs e)
    {
       js ="$reg="+ tools.getWebConfigKeyContent("reg")+";";
    }

}
