/*
 * Checks the caller against the login JSON: a logged-out caller gets a notlogin result, a
 * logged-in account of type "1" gets notauth, and other types pass.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class go_issue : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {

        LitJson.JsonData UserData = userclass.checkUserLogin_json();
        if (UserData["login"].ToString() == "yes")
        {
            if (UserData["accounttype"].ToString() == "1")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");

        };


    }
}
