/*
 * Logs the user out through userclass, then redirects to default.aspx.
 */
using System;

public class go_logout : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {
        userclass.logout();
        Response.Redirect("default.aspx");
    }
}
