/*
 * Builds a signed request to the address returned by soft.addr("userupdateaddr"). The request
 * carries the software info, the "v" and "buytype" query values and a Unix-style timestamp. It
 * fetches that URL and writes the remote response, or err JSON if the fetch throws. Page_Load
 * writes notauth unless the account type is "3", and then calls senduserupdate.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LitJson;
public partial class go_submituserupdate : System.Web.UI.Page
{
 
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData result = userclass.checkUserLogin_json();
        if (result["login"].ToString() == "yes")
        {
            if (result["accounttype"].ToString()!="3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }
        senduserupdate();
    }

    protected void senduserupdate()
    {
        int st = Convert.ToInt32(Request.QueryString["v"]);
     
        // The signkey value only feeds the signature and is never placed in the URL.
        string key = tools.getWebConfigKeyContent("signkey");
        string regcode = tools.getWebConfigKeyContent("regcode");
        string buytype = Request.QueryString["buytype"];
        string targeturl =soft.addr("userupdateaddr");
        long nowtime= timehelp.ConvertDateTimeToInt(System.DateTime.Now);
        JsonData info = soft.getSoftInfo();
        
       


             // s is the MD5 of id, st, regmode, regmodeinfo, ts, buytype and the key, joined with
             // no separators. In the hash, buytype comes after ts, which differs from the query
             // order, so the receiver must hash the fields in this exact order.
             targeturl = targeturl 
                   + "?id=" +info["id"] 
                   + "&st=" + st 
                   + "&regmode=" + info["regmode"] 
                   + "&regmodeinfo=" +info["regmodeinfo"]
                   + "&buytype=" +buytype
                   + "&ts=" + nowtime
                   + "&s=" + tools.MD5( info["id"]
                         + "" + st
                         + info["regmode"]
                         + "" + info["regmodeinfo"]
                         + "" + nowtime
                         + "" + buytype
                         + "" +key);
        string json = "";
        try
        {
            json = tools.getWebContent(targeturl, true, "");
           
           
        }
        catch (Exception)
        {

            // Any exception from the fetch becomes {"result":"err"}, and the cause is not kept.
            json = "{\"result\":\"err\"}";
 

        }

        tools.writeMessage(json);
    }
}
