/*
 * Receives a spreadsheet upload and saves it under temp as the user's "un" value plus the original
 * extension. It stores that extension in the "ft" cookie, which anaexcel reads back, and answers
 * with a script that calls window.parent.doupload so the enclosing page gets the result.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using LitJson;

public partial class go_doupload : System.Web.UI.Page
{
    public string sjs = "var uploadtype='';";

    protected void Page_Load(object sender, EventArgs e)
    {

        JsonData result = userclass.checkUserLogin_json();
        if (result["login"].ToString() == "yes")
        {
            if (result["accounttype"].ToString() == "1")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }
        string un=result["un"].ToString();
        // ContentLength is in bytes, so files of 99999 bytes or more are refused with
        // "over&size=99999".
        int limitsize = 99999;
        if (Request.Files.Count >= 1 && !String.IsNullOrEmpty(Request.Files[0].FileName))
        {

            string filename = Request.Files[0].FileName;
            // The extension is the lowercased text after the last dot. Wrapping it in dots makes
            // the lookup exact: ".xlsx." is found in ".xls.xlsx.", but ".xl." is not. A name
            // without a dot yields the whole name.
            string ext = filename.Substring(filename.LastIndexOf('.') + 1).ToLower();
            string allowed = ".xls.xlsx.";
            if (allowed.IndexOf("." + ext + ".") <0)
            {
                // Response.Redirect(string) ends the response, so the writeMessage after it does
                // not run.
                Response.Redirect("upload.aspx?m=typeerr");
                tools.writeMessage("typeerr");
            }
            string sSavePath = "";
           
            sSavePath = Server.MapPath("") + "\\temp\\";
            tools.writeMessage(uploadToDisk(sSavePath, un, limitsize, ""));

        }

    }
   
    public string uploadToDisk(string sSavePath, string un, int limitFileSize, string uploadtype)
    {

        string result = "";


        if (Request.Files[0].FileName != "")
        {
            if (Request.Files[0].ContentLength >= limitFileSize)
            {

                result = "over&size=" + limitFileSize.ToString();
            }
            else try
            {
                string filename=Request.Files[0].FileName;
                // The result holds the extension with its dot and original case, for example
                // ".xlsx". The same text is used both as the saved file's suffix and as the cookie
                // value.
                result = filename.Substring(filename.LastIndexOf('.'));

                Request.Files[0].SaveAs(sSavePath + un + result);
                result = filename.Substring(filename.LastIndexOf('.'));
                tools.responseCookies("ft", result);

            }
            catch (System.Exception e)
            {
                result = Request.Files[0].FileName + "<br>" + sSavePath + "<br>" + e.ToString();
                result = "err";
            }

        }
        else
        {
            result = "null";

        }



        // The '+' marks sit inside the quoted JavaScript string, so the parent receives literal
        // text such as '+.xlsx+' with the plus signs included.
        result = "<script>window.parent.doupload('+" + result + "+')</script>";
        return result;
    }
}
