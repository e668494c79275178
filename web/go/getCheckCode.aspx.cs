/*
 * Issues a four-character check code for SMS verification (t=1) or image verification. Page_Load
 * asks mySession for a random code and a session record, prefixing the mobile number to the code
 * in the SMS case. It then returns JSON with the session fields and the code drawn as a base64 PNG
 * data URI.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using LitJson;
using System.Web.Configuration;
using System.Linq;

public partial class go_getCheckCode : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //1，手机短信验证
        //2，图片验证
        int t = Convert.ToInt32(Request.QueryString["t"]);
        string mob = Request.QueryString["mob"];
        // Convert.ToInt32(null) yields 0, so a request without t is treated like image
        // verification.
        if (t == 1)
        {
            if (string.IsNullOrEmpty(mob))
            {
                tools.writeMessage("{\"result\":\"bad\"}");
            }
        }

        mySession my = new mySession();
        string checkcode = my.createRndStr(4);

        // In the SMS case the stored value is the number followed by the code, so mob 555 with
        // code AB12 stores 555AB12. The returned slots map to sid 0, ts 1, s 2 and t 3.
        string[] sdata = my.createSessionID(t, t == 1 ? (mob + checkcode) : checkcode);
        // Only the first seven slots are filled, and String.Concat treats the remaining null
        // entries as empty.
        string[] re = new string[11];
        re[0] = "{\"result\":\"ok\"";
        re[1] = ",\"t\":\"" + sdata[3] + "\"";
        re[2] = ",\"sid\":\"" + sdata[0] + "\"";
        re[3] = ",\"ts\":\"" + sdata[1] + "\"";
        re[4] = ",\"s\":\"" + sdata[2] + "\"";
        re[5] = ",\"img\":\"data:image/png;base64," + my.createCCImg(checkcode) + "\"";
        re[6] = "}";

        

        
        tools.writeMessage(String.Concat(re));
    }
}
