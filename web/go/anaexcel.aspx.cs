/*
 * Reads an uploaded spreadsheet from the temp folder and returns a JSON preview of its cells,
 * capped at 1000 rows and 50 columns. Page_Load builds the file path from the login result's "un"
 * value and the extension taken from the "ft" cookie, then writes the JSON from anaExcel.
 * excelToDB is not called in this file. It imports the same kind of sheet: it inserts one
 * SalaryTable header row, reads back that row's ID, bulk-copies the data rows into
 * SalaryDetailTable and then deletes the file.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using NetUtilityLib;
using System.Data;
using LitJson;
using System.Data.SqlClient;

public partial class go_anaexcel : System.Web.UI.Page
{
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
        // Only a cookie value of exactly ".xls" selects .xls. Any other value, including a missing
        // cookie, falls back to ".xlsx".
        string ext = tools.readCookies("ft") == ".xls" ? ".xls" : ".xlsx";
       string filepath=Server.MapPath("") + "\\temp\\" + result["un"].ToString() + ext;
       string rjson=anaExcel(filepath, 1000, 50);

        tools.writeMessage(rjson);
    }   

    /// <summary>
    /// Returns 0 on success, 1 when the sheet can't be read into a table, and 2 when there are
    /// fewer than two rows and at least one column. datastartrow is 1-based.
    /// </summary>
    protected int excelToDB(string filepath, string userid, int targetUnitsID, int datastartrow, int mobcolumnindex, int maxcolumnnum, int maxrownum, int year, int month)
    {
        int r = 0;
        ExcelHelper eh = new ExcelHelper(filepath);
        DataTable dt = eh.ExcelToDataTable(null);

        if (dt == null)
        {
            r = 1;
            return r;
        }
        string head = "";
        int cols = dt.Columns.Count;
        int rows = dt.Rows.Count;
        int tableid = 0;

        if (rows < 2 && cols >= 1)
        {

            r = 2;
            return r;

        }
        // Row 0 is treated as the header. Each cell has its line breaks removed and ends with
        // "\n", so the stored header can be split back into one entry per column.
        for (int i = 0; i < dt.Columns.Count; i++)
        {
            head = head + dt.Rows[0][i].ToString().Replace("\n", "") + "\n";


        }

        SqlHelper.ExecuteSql("INSERT INTO SalaryTable(uid,unitsid,tablehead,createdate,mobcolumnindex,datastartrow,rownum,colnum,year,month) VALUES('" + (userid ?? "").Replace("'", "''") + "'," + targetUnitsID + ",'" + head.Replace("'", "''") + "','" + DateTime.Now.ToString() + "'," + mobcolumnindex + "," + datastartrow + "," + rows + "," + cols + "," + year + "," + month + ")");
        // The new table ID is taken as the highest ID for this user. This relies on no other
        // insert for the same user landing between these two statements.
        tableid = Convert.ToInt32(SqlHelper.GetSingle("SELECT TOP 1  ID FROM SalaryTable WHERE UID='" + (userid ?? "").Replace("'", "''") + "' ORDER BY ID DESC"));
      
        string targetColumn = "";
        for (int i = 1; i <= cols; i++)
        {

            targetColumn = targetColumn + "f" + i + ",";


        }
        // The TOP 1 query is used here for its column layout f1..fN plus tableid, year and month,
        // so new rows built from it match the detail table's columns.
        targetColumn = "SELECT TOP 1 " + targetColumn + "tableid,year,month  FROM SalaryDetailTable"; ;
       DataTable  mydatatable=SqlHelper.Query( targetColumn);

      
        // For example, a 1200-row sheet with maxrownum 1000 gives 1000, and a 30-row sheet gives
        // 30. The column count is clamped the same way.
        maxrownum = dt.Rows.Count > maxrownum ? maxrownum : dt.Rows.Count;
        maxcolumnnum = dt.Columns.Count > maxcolumnnum ? maxcolumnnum : dt.Columns.Count;
        // datastartrow 3 starts at index 2, which skips the first two sheet rows.
        for (int i = datastartrow - 1; i < maxrownum; i++)
        {
            DataRow mydataRow = mydatatable.NewRow();
            for (int j = 0; j < maxcolumnnum; j++)
            {
                if (dt.Rows[i][j]!=null)
                {

                    if (dt.Rows[i][j].ToString().Length >0)
                    {

                        // Text of 50 characters or more is cut to its first 50.
                        if (dt.Rows[i][j].ToString().Length >= 50)
                        {

                            mydataRow[j]= dt.Rows[i][j].ToString().Substring(0, 50);
                        }
                        else
                        {
                            mydataRow[j] = dt.Rows[i][j].ToString();
                        }

                    }
                    else
                    {
                        mydataRow[j] = "";

                    }


                }
                else
                {
                    mydataRow[j] = null;

                }

            }
   
            mydataRow["tableid"] = tableid.ToString();
            mydataRow["month"] = month.ToString();
            mydataRow["year"] = year.ToString();
            mydatatable.Rows.Add(mydataRow);
        }







        SqlHelper.SqlBulkCopyByDatatable("SalaryDetailTable", mydatatable);

        // The file is deleted only after the bulk copy returns. If anything above throws, the
        // upload stays in temp.
        System.IO.File.Delete(filepath);
       


        return r;

    }

    /// <summary>
    /// The "m" field is "null", "rows", "cols" or "ok". When it is "ok", "row" and "col" hold the
    /// clamped sizes and "list" holds one object per row with keys r0, r1 and so on. A 3×2 sheet
    /// gives three objects, each with r0 and r1.
    /// </summary>
    protected string anaExcel(string filepath, int maxrownum,int maxcolumnnum)
    {
        JsonData jd = new JsonData();
        ExcelHelper eh = new ExcelHelper(filepath);
        DataTable dt = eh.ExcelToDataTable(null);

        if (dt == null)
        {
            jd["m"] = "null";
            return jd.ToJson();
        }
        int cols = dt.Columns.Count;
        int rows = dt.Rows.Count;
        // A sheet needs at least two rows and at least two columns to be previewed.
        if (rows <= 1)
        {
            jd["m"] = "rows";

            return jd.ToJson();
        }
        if (cols <= 1)
        {
            jd["m"] = "cols";
            return jd.ToJson();
        }
        jd["m"] = "ok";
        maxrownum =dt.Rows.Count > maxrownum ? maxrownum : dt.Rows.Count;
        maxcolumnnum=  dt.Columns.Count > maxcolumnnum ? maxcolumnnum : dt.Columns.Count;

        jd["row"] = maxrownum;
        jd["col"] = maxcolumnnum;
        JsonData jd_item = new JsonData();
        jd["list"] = new JsonData();

        for (int i = 0; i < maxrownum; i++)
        {
            jd_item = new JsonData();
            for (int j = 0; j < maxcolumnnum; j++)
            {
                if (dt.Rows[i][j]!=null)
                {

                    // A DBNull cell's ToString is empty, so empty database values reach the client
                    // as "" rather than null.
                    jd_item["r" + j] = dt.Rows[i][j].ToString().Length > 0 ? dt.Rows[i][j].ToString() : "";
                }
                else
                {
                    jd_item["r" + j] =null;

                }

            }
            jd["list"].Add(jd_item);
        }





        return jd.ToJson();
    }
}
