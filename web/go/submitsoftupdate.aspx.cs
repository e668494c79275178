/*
 * Page_Load is empty, so the page runs no code of its own when it loads.
 */
using System;

public class go_submitsoftupdate : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
    }
}
