/*
 * Imports an uploaded Excel salary sheet for a logged-in account whose type is not "1". Page_Load
 * reads row and column settings from the query string and the file temp\<openid> with an .xls or
 * .xlsx extension. excelToDB makes sure the user has a Units row, inserts a SalaryTable record
 * holding the joined header cells, copies the chosen data rows into SalaryDetailTable with one
 * bulk copy, and deletes the file. The response is the new table id or a negative code, or "err"
 * if anything throws.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.IO;
using LitJson;
using NetUtilityLib;
using System.Data.SqlClient;

public partial class go_doissue : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            if (loginjs["accounttype"].ToString() == "1") tools.writeMessage("{\"result\":\"notauth\"}");//权限不足 
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");//未登录 
        }

        string openid = loginjs["un"].ToString();
        // Only a cookie value of exactly ".xls" picks .xls; any other value, or no cookie, picks
        // .xlsx.
        string ftx = tools.readCookies("ft") == ".xls" ? ".xls" : ".xlsx";

        // MapPath("") gives the physical folder of this page, so the upload is looked for in a
        // temp folder beside it.
        string filepath = Server.MapPath(@"")+"\\temp\\" + openid + ftx;
        int databeginrow = Convert.ToInt32(Request.QueryString["databeginrow"]);
        // The mobile-number column is fixed to 1 and stored in SalaryTable as mobcolumnindex.
        int mobcolumnindex = 1;
        int dataendrow = Convert.ToInt32(Request.QueryString["dataendrow"]);
        int totalcolumn = Convert.ToInt32(Request.QueryString["totalcolumn"]);//总工资标题列
        int headrow = Convert.ToInt32(Request.QueryString["headrow"]);//标题占用行；
        // Caps on what is imported: at most 50 columns and 1000 sheet rows.
        int maxcolumnnum = 50;//最大的列数量
        int maxrownum = 1000;//最大的行数量
        int year = Convert.ToInt32(Request.QueryString["year"]);
        int month = Convert.ToInt32(Request.QueryString["month"]);
        // Passing 0 makes checkorcreateUnits find, or create, the user's own unit.
        int targetunitid = 0;

        string returnstr = "";
        
        try //尝试执行导入过程 返回结果
        {
            returnstr = excelToDB(filepath, openid, targetunitid, databeginrow, dataendrow, headrow, mobcolumnindex, maxcolumnnum, maxrownum, year, month,totalcolumn,1).ToString();
        }
        catch (Exception)
        {
            returnstr = "err";
        }
        tools.writeMessage(returnstr);
    }


    //判断检查单位ID
    protected int checkorcreateUnits(string un, int unitsid)
    {
        // With 0 it looks up the user's Units row and inserts one if none exists, then returns the
        // largest id for that un. With a nonzero id it returns that id only if the row belongs to
        // un, and 0 otherwise.
        if (unitsid == 0)
        {
            object o = SqlHelper.GetSingle("SELECT TOP 1 id FROM Units WHERE un='" + un.Replace("'", "''") + "'");
            if (o == null)
            {
                SqlHelper.ExecuteSql("INSERT INTO Units(un,createdate) VALUES('" + un.Replace("'", "''") + "','" + DateTime.Now.ToString() + "')");
            }
            unitsid = Convert.ToInt32(SqlHelper.GetSingle("SELECT MAX(id) FROM Units WHERE un='" + un.Replace("'", "''") + "'"));
        }
        else
        {
            DataRow drunits = SqlHelper.QueryRow("SELECT TOP 1 * FROM units WHERE un='" + un.Replace("'", "''") + "' AND id=" + unitsid);
            if (drunits == null) unitsid = 0;
        }
        return unitsid;
    }

    /// <summary>
    /// Returns -3 when no unit is available, -1 when the sheet reads as null, -2 for fewer than two
    /// rows, and otherwise the new SalaryTable id.
    /// </summary>
    protected int excelToDB(string filepath, string userid,
        int targetUnitsID,
        int datastartrow, int dataendrow, int headrow,
        int mobcolumnindex, int maxcolumnnum, int maxrownum
        , int year, int month,int totalsalarycol,int status)
    {
        int result = 0;//判断是否创建或查找成功
        #region 检查



        targetUnitsID=checkorcreateUnits(userid, targetUnitsID);
        if (targetUnitsID == 0)
        {
            return -3;
        }
        #region
        ExcelHelper eh = new ExcelHelper(filepath);//IO操作
        #endregion

        DataTable dt = eh.ExcelToDataTable(null);//转换为内存数据表
        if (dt == null)
        {
            result = -1;//读取数据为空;
            return result;
        }
        string head = "";
        //SalaryTable数据对应创建列
        int colnum = dt.Columns.Count >= maxcolumnnum ? maxcolumnnum : dt.Columns.Count;
        int rownum = dt.Rows.Count;
        int tableid = 0;
        // When there is at least one column, a sheet with 0 or 1 rows is rejected as a bad file.
        if (rownum < 2 && colnum >= 1)
        {
            result = -2;
            return result;//空excel文档或仅含单行数据则认为是坏文件；
        }
        #endregion
        #region 读取头部标题，并执行插入操作例入SalaryTable,读取出tableid;

        for (int i = 0; i < colnum; i++)
        {
            // headrow is 1-based. Newlines inside a cell are removed because \n separates the
            // cells; for example, cells "Name" and "Pay" become "Name\nPay" once the last \n is
            // cut off.
            head = head + dt.Rows[headrow - 1][i].ToString().Replace("\n", "") + "\n";//将新的工资表的标题头给出来，放入head中
        }
        head = head.Substring(0, head.Length - 1);//写入新的表头
        

            // datanum comes from the requested rows before any clamping; for example, rows 3 to 12
            // give 12 - 3 + 1 = 10.
            SqlHelper.ExecuteSql(

                "INSERT INTO SalaryTable(uid,unitsid,tablehead,createdate,mobcolumnindex,datastartrow,rownum,colnum,year,month,datanum,status)"
                + " VALUES('" + userid.Replace("'", "''") + "'," + targetUnitsID + ",'" + head.Replace("'", "''") + "','" + DateTime.Now.ToString() + "'," + mobcolumnindex + "," + datastartrow + "," + rownum + " ," + colnum + "," + year + "," + month + ","
                + Convert.ToString(dataendrow - datastartrow + 1) +//计算出datanum
                "," + status + ")"
           );//写入新的salarytable工资表基本信息，用于上传工资使用状态；



            // The new table id is read back as the highest SalaryTable ID for this uid.
            tableid = Convert.ToInt32(SqlHelper.GetSingle("SELECT TOP 1  ID FROM SalaryTable WHERE UID='" + userid.Replace("'", "''") + "' ORDER BY ID DESC"));
            result = tableid;
        #endregion
        #region 导入数据

        string fstr = "";
        for (int f = 1; f <= colnum; f++)
        {
            fstr = fstr + "f" + f + ",";
        }
        // For colnum 3 the query is "SELECT TOP 1 f1,f2,f3,tableid,year,month,totalsalary FROM
        // SalaryDetailTable". It is used to get a DataTable with these columns, and the imported
        // rows are added to it.
        fstr = "SELECT TOP 1 " + fstr + "tableid,year,month,totalsalary  FROM SalaryDetailTable";//tableid与year月份为附加数据外列

        DataTable salarydetailtable = SqlHelper.Query(fstr);//查询一个合适的新创建的datatable表pattern

        //判断dt数据源与准备导入的数据数选取最合适大小
        maxrownum = dt.Rows.Count >= maxrownum ? maxrownum : dt.Rows.Count;
        dataendrow = (dataendrow >= maxrownum) ? maxrownum : dataendrow;
        maxcolumnnum = dt.Columns.Count >= maxcolumnnum ? maxcolumnnum : dt.Columns.Count;

        // datastartrow and dataendrow are 1-based and inclusive, while r is 0-based. Start 3 and
        // end 12 read dt rows 2 through 11.
        for (int r = datastartrow - 1; r < dataendrow; r++)//从数据起始行开始
        {

            DataRow dr = salarydetailtable.NewRow();

            // dr[c] addresses columns by position, and the f columns come first in the query, so
            // sheet column c lands in f(c+1).
            for (int c = 0; c < maxcolumnnum; c++)
            {
                if (dt.Rows[r][c] != null)//插入检查，看看是否等于空
                {
                    if (dt.Rows[r][c].ToString().Length > 0)//检查是否为空白，值得迷惑的是，从excel得到的空白不是null，而是Value为空，这点很容易搞错
                    {
                        // Values of 50 or more characters are cut to their first 50.
                        if (dt.Rows[r][c].ToString().Length >= 50) dr[c] = (dt.Rows[r][c]).ToString().Substring(0, 50);
                        else dr[c] = (dt.Rows[r][c]).ToString();
                    }
                    else //如果是空白数据
                    {
                        dr[c] = "";//给出空白
                    }
                }
                else
                {
                    dr[c] = null;
                }


            }
            dr["tableid"] = tableid.ToString();
            dr["month"] = month.ToString();
            dr["year"] = year.ToString();
            // totalsalarycol is 1-based and indexes the same sheet row; its text is stored as
            // totalsalary.
            dr["totalsalary"] = dt.Rows[r][totalsalarycol - 1].ToString();
            salarydetailtable.Rows.Add(dr);

        }
        // All rows collected in salarydetailtable are written in one bulk copy.
        SqlHelper.SqlBulkCopyByDatatable("SalaryDetailTable", salarydetailtable);//使用批量插入功能插入到数据库；

        // The upload is deleted only when the import reaches this point; early returns and
        // exceptions leave the file in place.
        File.Delete(filepath);//删除掉上传文件

        #endregion


        return result;
    }


}
