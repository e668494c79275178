/*
 * Echoes the names of all posted form fields as one string, each followed by a semicolon; for
 * example, fields a and b give "a;b;".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using LitJson;

public partial class go_sendsms_submit : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string str = "";
        foreach (string s in Request.Form.AllKeys)
        {
            str = str + s + ";";//获取key;
        }

        tools.writeMessage(str);

    }

   
}
