/*
 * Registers a user, or resets an existing user's password, after mySession.checkSession validates
 * the posted session values. Registration goes through userclass.userreg_soft. A reset stores the
 * MD5 of the new password in ut.pwd and answers modifyok, modifybad or notfound.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using LitJson;



public partial class go_userreg_submit : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        doUserReg();


    }
    protected void doUserReg()
    {

        int type = Convert.ToInt32(Request.Form["t"]);
        string sid = Request.Form["sid"];
        string ts = Request.Form["ts"];
        string sbin = Request.Form["s"];
        string c = Request.Form["cc"];
        string pwd = Request.Form["pwd"];
        string openid = Request.Form["un"];
        string resetpwd = Request.Form["resetpwd"];
        //组装成session文件
        string filename ;
        // The session file name is openid plus cc for type 1 or a reset, and cc alone otherwise.
        if (type == 1 || resetpwd == "yes") filename = openid + c;
        else filename = c;
        mySession ms = new mySession();

        // Any result other than "ok" is sent back as the result value.
        string checkresult = ms.checkSession(sid, sbin, ts, type, filename, 10, "M");
        if (checkresult != "ok")
        {

            tools.writeMessage("{\"result\":\"" + checkresult + "\"}");
        }


        //检查是否有数据库执行
        if (resetpwd != "yes")
        {
            // The reply from userreg_soft is written to the client as it is returned.
            tools.writeMessage(userclass.userreg_soft(openid, pwd, 1, 1, "", "", 1, 1, 1, "", "", "", "", "", ""));

        }
        else
        {
            //检查是否存在该用户，，默认
            SqlParameter[] spu = new SqlParameter[1];
            // The same one-item parameter array serves both the lookup and the update, binding
            // @openid in each.
            spu[0] =new SqlParameter("@openid",openid);

            DataRow dr = SqlHelper.QueryRow("SELECT TOP 1 * FROM ut WHERE openid=@openid",spu);
            string returnstr = "";
            if (dr != null)
            {
                // Only the MD5 hash of the new password is put into the SQL text; openid stays a
                // parameter. One changed row gives modifyok, and any other count gives modifybad.
                int ret = SqlHelper.ExecuteSql("UPDATE ut SET pwd='" + tools.MD5(pwd) + "' WHERE openid=@openid", spu);
                //如果修改成功,则执行返回
                if (ret == 1)
                {
                    returnstr = "{\"result\":\"" + "modifyok" + "\"}";
                }
                else
                {
                    returnstr = "{\"result\":\"" + "modifybad" + "\"}";

                }
                tools.writeMessage(returnstr);
            }
            else
            {
                returnstr = "{\"result\":\"" +"notfound" +  "\"}";
                tools.writeMessage(returnstr);//表示此用户不存在
            }

        }

    }

}
