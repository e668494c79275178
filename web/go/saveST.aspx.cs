/*
 * Creates or updates a SalaryTable header row for the signed-in user from posted form fields, and
 * writes back the table id. Account type "1" gets a notauth message before the save call.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using LitJson;

public partial class go_saveST : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData jd = userclass.checkUserLogin_json();
        if (jd["login"].ToString() == "yes")
        {
            if (jd["accounttype"].ToString() == "1")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }

        // The un value from the login check becomes the table owner in both the insert and the
        // update.
        tools.writeMessage(saveSalaryTable(jd["un"].ToString()));
    }





    /// <summary>
    /// 保存工资表
    /// </summary>
    protected string saveSalaryTable(string un)
    {


        string returnTid = "";

        // Convert.ToInt32 gives 0 for a missing field, so a form without modifytid takes the
        // insert branch.
        int month = Convert.ToInt32(Request.Form["month"]);
        int year = Convert.ToInt32(Request.Form["year"]);
        int totalCol=Convert.ToInt32(Request.Form["totalcol"]);
        string th = Request.Form["th"];
        int modifyTid = Convert.ToInt32(Request.Form["modifytid"]);

        // The phone column index and the data start row are fixed at 1 and 2 rather than read from
        // the form.
        int mobColNum = 1; //手机列序号
        int rowIndex = 2; //工资表数据开始行
        // cols counts the submitted headers before the phone header is prefixed below. Example: th
        // "A\nB" stores cols 2 with a three-entry tablehead.
        int thLen = th.Split('\n').Length; //工资表列数

        SqlParameter[] Par ={
                               new SqlParameter("@year", year),
                               new SqlParameter("@month", month),
                               new SqlParameter("@mobcolumnindex",mobColNum),
                               new SqlParameter("@datastartrow",rowIndex),
                               new SqlParameter("@cols",thLen),
                               new SqlParameter("@th","手机号\n"+th),
                               new SqlParameter("@createdate",DateTime.Now.ToString()),
                               new SqlParameter("@totalcolumn",totalCol),
                                new SqlParameter("@uid",un)
                            };

        if (modifyTid == 0)
        {
            SqlHelper.ExecuteSql("INSERT INTO SalaryTable(uid,tablehead,createdate,mobcolumnindex,datastartrow,rownum,colnum,year,month,totalcolumn) VALUES(@uid,@th,@createdate,@mobcolumnindex,@datastartrow,0,@cols,@year,@month,@totalcolumn)", Par);
            // The new id is read back as the highest id owned by this uid.
            returnTid = SqlHelper.GetSingle("SELECT TOP 1 id FROM salarytable WHERE uid=@uid ORDER BY id DESC", Par).ToString();
        }
        else
        {
            // The uid condition means the update only touches a table owned by the caller.
            // modifyTid is still returned even when no row matched.
            SqlHelper.ExecuteSql("UPDATE salarytable SET tablehead=@th,createdate=@createdate,mobcolumnindex=@mobcolumnindex,datastartrow=@datastartrow,colnum=@cols,year=@year,month=@month,totalcolumn=@totalcolumn WHERE id=" + modifyTid.ToString() + " AND uid=@uid", Par);
            returnTid = modifyTid.ToString();
        }

        return returnTid;

    }
}
