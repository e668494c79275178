/*
 * Deletes the ut row whose openid equals the "targetuser" query value and writes ok or notfound
 * JSON. Page_Load runs the login check, writing notauth unless the account type is "3", and then
 * calls deluser.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LitJson; 
using System.Data.SqlClient;
public partial class go_deluser : System.Web.UI.Page
{
    
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData result = userclass.checkUserLogin_json();

        if (result["login"].ToString() == "yes")
        {
            if (result["accounttype"].ToString()!= "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
            }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }
        deluser();

    }
    protected void deluser()
    {
        string json = "";
        string targetuser=Request.QueryString["targetuser"];

   
        SqlParameter[] par = new SqlParameter[1];
        par[0] = new SqlParameter("@openid", targetuser);
        int result;
       
        result =SqlHelper.ExecuteSql("DELETE FROM ut WHERE openid=@openid", par);
        // Only exactly one deleted row counts as ok. Zero rows, or several rows sharing that
        // openid, report notfound.
        if (result == 1)
            {
            json = "{\"result\":\"ok\"}";
            }
            else
            {
                json = "{\"result\":\"notfound\"}";
            }


        tools.writeMessage(json);

    }

}
