/*
 * Bulk-creates user accounts for account type "3". It posts a newline-separated user list and one
 * shared password to userclass.userreg_soft, and collects a per-user outcome. It stops early when
 * the user quota is reached. The response adds counts and the quota figures from
 * soft.checkRegInfo.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using LitJson;

public partial class go_user_create : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData jd = userclass.checkUserLogin_json();

        if (jd["login"].ToString() == "yes")
        {
            if (jd["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }




        createdate();
    }


    protected void createdate()
    {
        // retJd is the response object, while retjd below holds each parsed registration reply,
        // and the two names differ only in case.
        JsonData retJd = new JsonData();

        retJd["list"] = new JsonData();
        string userlist = Request.Form["userlist"];
        string pwd = Request.Form["pwd"];
        if (String.IsNullOrEmpty(userlist))
        {
            tools.writeMessage("{\"result\":\"usernull\"}");
        }

        // A null userlist reaches this Split after the usernull message is written.
        string[] arrUsers = userlist.Split('\n');

        JsonData retjd = new JsonData();   
        JsonData jdb = new JsonData();   
        
        // submitusernum counts every split entry, blanks included. Example: "a\n\nb" reports 3
        // while registering 2.
        int submitusernum = arrUsers.Length;
        int successnum = 0;
        int repeatnum = 0;

        retJd["result"] = "ok";

        int returncount = 0;
        for (int i = 0; i < arrUsers.Length; i++)
        {
            if (arrUsers[i] != "")
            {
                // Every user gets the same password, and the trailing 1, 1 arguments are fixed.
                retjd = JsonMapper.ToObject(userclass.userreg_soft(arrUsers[i], pwd, 1, 1));

                jdb = new JsonData();
                returncount++;
                if (retjd["result"].ToString() == "ok")
                {
                    jdb["result"] = "ok";
                    jdb["user"] = arrUsers[i];

                    successnum++;
                }
                else if (retjd["result"].ToString() == "usernumover")
                {
                    jdb["result"] = "usernumover";
                    jdb["user"] = arrUsers[i];
                    retJd["result"] = "usernumover";
                    retJd["list"].Add(jdb);
                    
                    break;
                   
                }
                else if (retjd["result"].ToString() == "repeat")
                {
                    jdb["result"] = "repeat";
                    jdb["user"] = arrUsers[i];
                    repeatnum++;

                }

                // A reply other than ok, usernumover or repeat still adds an entry, but without
                // result or user set.
                retJd["list"].Add(jdb);
            }
            
        }

        // list becomes null when the input held only blank lines.
        if (returncount == 0) retJd["list"] = null;
        retJd["submitusernum"] = submitusernum;
        retJd["successnum"] = successnum;
        retJd["repeatnum"] = repeatnum;
        
        soft sf = new soft();
        JsonData checkregjd = sf.checkRegInfo();
        // usernum and usernum_curr come straight from the registration check.
        retJd["usernum"] = checkregjd["usernum"];
        retJd["usernum_curr"] = checkregjd["usernum_curr"];
        tools.writeMessage(retJd.ToJson());

    }
}
