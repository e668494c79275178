/*
 * Page_Load is empty, so this code-behind adds no behaviour of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

public partial class go_querysms : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
     
    }
}
