/*
 * Drives the salary pages of one shared installed site over HTTP as the manager, an employee and
 * the admin, and checks both the JSON answers and the rows left in SalaryTable and
 * SalaryDetailTable. Sheet builds workbooks in memory and Upload posts them. NewTable and RowId
 * set up tables row by row, so each test works on data it made itself. Every class in the
 * "installed" collection shares one site and one database, so each test uses mobiles of its own
 * and reads back by table id rather than assuming empty tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

/// <summary>The managers' salary tables and the employees' side of them.</summary>
[Collection("installed")]
public class SalaryTests
{
    /// <summary>
    /// The fixture shared with the other test classes in the collection; its database keeps
    /// whatever earlier tests wrote.
    /// </summary>
    readonly InstalledSite site;
    /// <summary>
    /// Comes from the site's login cache, so this session and its cookies carry over from test to
    /// test.
    /// </summary>
    readonly Client manager;

    public SalaryTests(InstalledSite site)
    {
        this.site = site;
        manager = site.As("manager");
    }

    /// <summary>
    /// Row 0 holds the four headings, and each later row r holds mobile "1310000000"+r, a name
    /// ending in r, and the numbers 1000*r+c in columns 2 and 3. With rows = 3, row 2 gets
    /// 13100000002, 2002 and 2003. With rows = 1 the sheet has headings only. Mobiles stay 11
    /// digits only while r is a single digit.
    /// </summary>
    static byte[] Sheet(bool xlsx, int rows)
    {
        IWorkbook wb = xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
        ISheet sheet = wb.CreateSheet("工资");
        string[] head = { "手机号", "姓名", "基本工资", "合计" };
        for (int r = 0; r < rows; r++)
        {
            IRow row = sheet.CreateRow(r);
            for (int c = 0; c < head.Length; c++)
            {
                if (r == 0) row.CreateCell(c).SetCellValue(head[c]);
                else if (c == 0) row.CreateCell(c).SetCellValue("1310000000" + r);
                else if (c == 1) row.CreateCell(c).SetCellValue("员工" + r);
                else row.CreateCell(c).SetCellValue(1000 * r + c);
            }
        }
        // The workbook is written only after all rows exist; the returned bytes are what Upload
        // posts.
        var ms = new MemoryStream();
        wb.Write(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Posts the bytes as the form field "file" under the given file name, as the manager. The
    /// response is returned unread so that tests can check its status, headers or body.
    /// </summary>
    HttpResponseMessage Upload(string name, byte[] data)
    {
        var form = new MultipartFormDataContent();
        form.Add(new ByteArrayContent(data), "file", name);
        return manager.Send("go/doupload.aspx", form);
    }

    /// <summary>A table made with saveST, one row a mobile added with salarydetail_input; answers its id.</summary>
    string NewTable(params string[] mobiles)
    {
        // modifytid 0 makes a new table and the body is its id. The site puts the mobile column in
        // front of the two given headings.
        string tid = manager.Post("go/saveST.aspx", "month", "10", "year", "2026", "totalcol", "3", "th", "姓名\n合计", "modifytid", "0");
        // Each line of v is one cell: the mobile, a name built from it, and 8000, which later
        // shows as the row's total.
        foreach (string mob in mobiles)
            Assert.Equal("ok", (string)manager.PostJson("go/salarydetail_input.aspx", "tid", tid, "v", mob + "\n" + mob + "的名字\n8000")["result"]);
        return tid;
    }

    /// <summary>
    /// Finds a detail row by table id and the mobile held in f1. Scalar gives null when nothing
    /// matches, so the row must exist before this is called.
    /// </summary>
    string RowId(string tid, string mob) => site.Scalar("SELECT id FROM SalaryDetailTable WHERE tableid=" + tid + " AND f1='" + mob + "'").ToString();

    [Fact]
    public void UploadedSheetsArePreviewedAndImported()
    {
        // Runs upload, preview and import once per format; months 8 and 9 keep the two imported
        // tables apart.
        foreach (bool xlsx in new[] { true, false })
        {
            string ext = xlsx ? ".xlsx" : ".xls";
            // The answer echoes the extension inside the script call, and the upload is kept as
            // temp/manager plus that extension, named after the uploader.
            Assert.Equal("<script>window.parent.doupload('+" + ext + "+')</script>", Upload("salary" + ext, Sheet(xlsx, 3)).Content.ReadAsStringAsync().Result);
            Assert.True(File.Exists(Path.Combine(site.Web, "temp", "manager" + ext)));
            // The preview reads that temp file: 3 rows by 4 columns. list[0] is the heading row,
            // so list[1].r0 is the first data row's mobile.
            JObject preview = manager.Json("go/anaexcel.aspx");
            Assert.Equal("ok", (string)preview["m"]);
            Assert.Equal(3, (int)preview["row"]);
            Assert.Equal(4, (int)preview["col"]);
            Assert.Equal("13100000001", (string)preview["list"][1]["r0"]);
            // Rows count from 1 here: heading row 1 and data rows 2 to 3, so two detail rows are
            // imported. The body is the new table's id.
            string tid = manager.Get("go/doissue.aspx?databeginrow=2&dataendrow=3&totalcolumn=4&headrow=1&year=2026&month=" + (xlsx ? 8 : 9));
            // Comparing with MAX(id) holds because the assembly-wide setting runs tests one at a
            // time, so nothing else inserts in between.
            Assert.Equal(site.Scalar("SELECT MAX(id) FROM SalaryTable").ToString(), tid);
            // Importing removes the uploaded temp file.
            Assert.False(File.Exists(Path.Combine(site.Web, "temp", "manager" + ext)));
            // Here the head is taken from the sheet as it stands, mobile heading included; it gets
            // no extra column as saveST tables do.
            Assert.Equal("手机号\n姓名\n基本工资\n合计", site.Scalar("SELECT tablehead FROM SalaryTable WHERE id=" + tid));
            Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT status FROM SalaryTable WHERE id=" + tid)));
            Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT datanum FROM SalaryTable WHERE id=" + tid)));
            Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT COUNT(1) FROM SalaryDetailTable WHERE tableid=" + tid)));
            // totalsalary comes from the last column: row 2, column 3 holds 1000*2+3 = 2003.
            Assert.Equal("2003", site.Scalar("SELECT totalsalary FROM SalaryDetailTable WHERE tableid=" + tid + " AND f1='13100000002'"));
            // f1 and f2 take the sheet's first two columns, the mobile and the name.
            Assert.Equal("员工1", site.Scalar("SELECT f2 FROM SalaryDetailTable WHERE tableid=" + tid + " AND f1='13100000001'"));
        }
    }

    [Fact]
    public void BadUploadsAndSheetsAreTurnedAway()
    {
        // A name without an Excel extension is refused with a redirect rather than the script
        // answer.
        var r = Upload("salary.txt", new byte[] { 1, 2, 3 });
        Assert.Equal(HttpStatusCode.Found, r.StatusCode);
        Assert.Contains("upload.aspx?m=typeerr", r.Headers.Location.ToString());
        // The client never follows redirects, so the test follows this one by hand, keeping only
        // the Location's last segment under go/.
        string page = manager.Get("go/" + r.Headers.Location.ToString().Split('/').Last());
        Assert.Contains("只能上传 .xls 或 .xlsx", page);
        // The error page still offers the upload form.
        Assert.Contains("<form action=\"doupload.aspx\" method=\"post\" enctype=\"multipart/form-data\">", page);
        Assert.Contains("<input type=\"file\" name=\"file\"", page);
        // Without m=typeerr the same page shows no error text.
        Assert.DoesNotContain("只能上传", manager.Get("go/upload.aspx"));
        // Removes any temp file left by an earlier test, so the check below shows that the
        // oversized upload wrote nothing. File.Delete does not throw when the file is missing.
        File.Delete(Path.Combine(site.Web, "temp", "manager.xlsx"));
        // 100000 zero bytes pass the extension check but get the over marker and a size instead of
        // being stored.
        Assert.Equal("<script>window.parent.doupload('+over&size=99999+')</script>", Upload("big.xlsx", new byte[100000]).Content.ReadAsStringAsync().Result);
        Assert.False(File.Exists(Path.Combine(site.Web, "temp", "manager.xlsx")));
        // A sheet holding only the heading row is stored, but the preview answers "rows".
        Upload("one.xlsx", Sheet(true, 1));
        Assert.Equal("rows", (string)manager.Json("go/anaexcel.aspx")["m"]);
        Upload("s.xlsx", Sheet(true, 3));
        // headrow 0 is refused with "err" even though the data rows are valid.
        Assert.Equal("err", manager.Get("go/doissue.aspx?databeginrow=2&dataendrow=3&totalcolumn=4&headrow=0&year=2026&month=1"));
    }

    [Fact]
    public void TablesAreCreatedModifiedListedAndShown()
    {
        string tid = NewTable("13200000001");
        // A saveST table gets the mobile heading in front of the submitted names.
        Assert.Equal("手机号\n姓名\n合计", site.Scalar("SELECT tablehead FROM SalaryTable WHERE id=" + tid));
        // Passing the table's own id as modifytid rewrites it in place and answers the same id.
        Assert.Equal(tid, manager.Post("go/saveST.aspx", "month", "11", "year", "2026", "totalcol", "2", "th", "姓名\n实发\n备注", "modifytid", tid));
        Assert.Equal("手机号\n姓名\n实发\n备注", site.Scalar("SELECT tablehead FROM SalaryTable WHERE id=" + tid));
        // The admin tries to rewrite the manager's table. The head read back below is unchanged,
        // so only the owner's rewrite takes effect.
        site.As("admin").Post("go/saveST.aspx", "month", "1", "year", "2026", "totalcol", "1", "th", "别人的", "modifytid", tid);
        Assert.Equal("手机号\n姓名\n实发\n备注", site.Scalar("SELECT tablehead FROM SalaryTable WHERE id=" + tid));
        // colnum counts the three submitted headings, not the mobile column added in front.
        Assert.Equal(3, Convert.ToInt32(site.Scalar("SELECT colnum FROM SalaryTable WHERE id=" + tid)));
        // The list also holds tables that other tests made, so it is narrowed to this id.
        JObject table = manager.Json("go/salarytable_load.aspx")["list"].Cast<JObject>().Single(t => (string)t["id"] == tid);
        Assert.Equal(11, (int)table["month"]);
        Assert.Equal(2, (int)table["totalColumn"]);
        JObject detail = manager.Json("go/salarytabledetail_load.aspx?tid=" + tid);
        Assert.Equal(new[] { "手机号", "姓名", "实发", "备注" }, detail["head"].Select(h => (string)h));
        // value lists the row's cells in heading order, so index 1 is the name.
        Assert.Equal("13200000001的名字", (string)detail["list"][0]["value"][1]);
        Assert.Equal("8000", (string)detail["list"][0]["totalsalary"]);
        // For an id with no table, list comes back as JSON null, not as an empty array.
        Assert.Equal("null", manager.Json("go/salarytabledetail_load.aspx?tid=" + tid + "0")["list"].Type.ToString().ToLower());
    }

    [Fact]
    public void CellsChangeUntilTheEmployeeConfirms()
    {
        // The mobile must also be a login so that the employee can confirm the row.
        site.AddUser("13200000002", 1);
        string tid = NewTable("13200000002");
        string id = RowId(tid, "13200000002");
        // c is the 1-based field number: c=3 writes f3, the cell that held 8000.
        Assert.Equal("ok", (string)manager.PostJson("go/salarydata_submitmodify.aspx", "tableid", tid, "id", id, "c", "3", "value", "9000")["result"]);
        Assert.Equal("9000", site.Scalar("SELECT f3 FROM SalaryDetailTable WHERE id=" + id));
        var employee = new Client(site);
        employee.Login("13200000002", Site.Pwd);
        // audit 1 confirms the row. The answer lists the row's messages, with this memo first.
        JObject confirm = employee.PostJson("go/salary_confirm.aspx", "id", id, "tableid", tid, "audit", "1", "msg", "没问题");
        Assert.Equal("ok", (string)confirm["result"]);
        Assert.Equal("没问题", (string)confirm["list"][0]["memo"]);
        // Once the row is confirmed the edit is refused with a message, and f3 keeps 9000.
        JObject refused = manager.PostJson("go/salarydata_submitmodify.aspx", "tableid", tid, "id", id, "c", "3", "value", "1");
        Assert.Equal("已确认的工资不能修改", (string)refused["msg"]);
        Assert.Equal("9000", site.Scalar("SELECT f3 FROM SalaryDetailTable WHERE id=" + id));
    }

    [Fact]
    public void RowsAndTablesAreDeletedAndPublicationToggles()
    {
        string tid = NewTable("13200000003", "13200000004", "13200000005");
        // mob takes comma-separated mobiles. The trailing comma deletes nothing extra, so num is 2
        // and one row remains.
        JObject del = manager.PostJson("admin/salarydetail_del.aspx", "tableid", tid, "mob", "13200000003,13200000004,");
        Assert.Equal("2", (string)del["num"]);
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(1) FROM SalaryDetailTable WHERE tableid=" + tid)));
        // The admin cannot delete rows in the manager's table and gets notfound.
        Assert.Equal("notfound", (string)site.As("admin").PostJson("admin/salarydetail_del.aspx", "tableid", tid, "mob", "13200000005")["result"]);
        // Each call flips status: to 1 here and back to 0 on the next call.
        Assert.Equal("ok", (string)manager.Json("go/salarytable_setstatus.aspx?tableid=" + tid)["result"]);
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT status FROM SalaryTable WHERE id=" + tid)));
        manager.Get("go/salarytable_setstatus.aspx?tableid=" + tid);
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT status FROM SalaryTable WHERE id=" + tid)));
        // The admin's delete of the manager's table is ignored, and both the table and its
        // remaining row stay.
        site.As("admin").Get("go/salarytable_del.aspx?tableid=" + tid);
        Assert.Equal(tid, site.Scalar("SELECT id FROM SalaryTable WHERE id=" + tid).ToString());
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(1) FROM SalaryDetailTable WHERE tableid=" + tid)));
        // The owner's delete removes the table and all its detail rows.
        Assert.Equal("ok", manager.Get("go/salarytable_del.aspx?tableid=" + tid));
        Assert.Null(site.Scalar("SELECT id FROM SalaryTable WHERE id=" + tid));
        Assert.Null(site.Scalar("SELECT id FROM SalaryDetailTable WHERE tableid=" + tid));
    }

    [Fact]
    public void EmployeeAndManagerDiscussARow()
    {
        site.AddUser("13200000006", 1);
        string tid = NewTable("13200000006");
        string id = RowId(tid, "13200000006");
        var employee = new Client(site);
        employee.Login("13200000006", Site.Pwd);
        // salary_load gives this employee exactly one row, with its table id and total.
        JObject mine = employee.Json("go/salary_load.aspx");
        Assert.Equal(tid, (string)mine["list"].Single()["tableid"]);
        Assert.Equal("8000", (string)mine["list"].Single()["totalsalary"]);
        Assert.Equal("bad", (string)employee.Json("go/salary_loaddetail.aspx?y=2026&m=10")["result"]);
        // Appending "0" to the row id points away from this employee's row. The confirm is refused
        // with err and writes no Msg row for that id.
        Assert.Equal("err", (string)employee.PostJson("go/salary_confirm.aspx", "id", id + "0", "tableid", tid, "audit", "2", "msg", "不是我的")["result"]);
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(1) FROM Msg WHERE targetid=" + id + "0")));
        // audit 2 objects to the row. The text holds < and & to check how messages are escaped.
        employee.PostJson("go/salary_confirm.aspx", "id", id, "tableid", tid, "audit", "2", "msg", "实发 < 应发 & 少了加班费");
        JObject reply = manager.PostJson("go/admin_reconfirm.aspx", "tableid", tid, "id", id, "msg", "已补上");
        // The thread comes newest first, and the employee's text is stored HTML-escaped, so every
        // reader gets &lt; and &amp;.
        string[] thread = { "已补上", "实发 &lt; 应发 &amp; 少了加班费" };
        Assert.Equal(thread, reply["list"].Select(m => (string)m["memo"]));
        Assert.Equal(thread, manager.Json("go/admin_confirmsalary_load.aspx?tableid=" + tid + "&id=" + id)["list"].Select(m => (string)m["memo"]));
        Assert.Equal(thread, employee.Json("go/salaryconfirm_load.aspx?id=" + id + "&tableid=" + tid)["list"].Select(m => (string)m["memo"]));
        // A different employee asking for this row gets list null.
        Assert.Equal(JTokenType.Null, site.As("employee").Json("go/salaryconfirm_load.aspx?id=" + id + "&tableid=" + tid)["list"].Type);
        Assert.Equal(2, Convert.ToInt32(site.Scalar("SELECT audit FROM SalaryDetailTable WHERE id=" + id)));
        // The admin does not own the table and gets notfound.
        Assert.Equal("notfound", (string)site.As("admin").Json("go/admin_confirmsalary_load.aspx?tableid=" + tid + "&id=" + id)["result"]);
        // Deleting the employee's account keeps the thread readable and still lets the manager
        // reply.
        Assert.Equal("ok", (string)site.As("admin").Json("go/deluser.aspx?targetuser=13200000006")["result"]);
        Assert.Equal(thread, manager.Json("go/admin_confirmsalary_load.aspx?tableid=" + tid + "&id=" + id)["list"].Select(m => (string)m["memo"]));
        Assert.Equal("ok", (string)manager.PostJson("go/admin_reconfirm.aspx", "tableid", tid, "id", id, "msg", "好的")["result"]);
    }

    [Fact]
    public void EmployeesClearTheirOwnRows()
    {
        site.AddUser("13200000007", 1);
        // Two tables carry the same mobile: one is cleared by row id and the other by table id.
        string tid = NewTable("13200000007"), tid2 = NewTable("13200000007");
        var employee = new Client(site);
        employee.Login("13200000007", Site.Pwd);
        Assert.Equal("ok", (string)employee.Json("go/clearMySalary.aspx?id=" + RowId(tid, "13200000007"))["result"]);
        // An id that is not one of the employee's rows gives err.
        Assert.Equal("err", (string)employee.Json("go/clearMySalary.aspx?id=" + RowId(tid, "13200000007") + "0")["result"]);
        Assert.Equal("ok", (string)employee.Json("go/salary_clear.aspx?tableid=" + tid2)["result"]);
        foreach (string t in new[] { tid, tid2 })
        {
            // Both ways blank f2, the name, and set userclear to 1, leaving the row in place.
            Assert.Equal("", site.Scalar("SELECT f2 FROM SalaryDetailTable WHERE tableid=" + t));
            Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT userclear FROM SalaryDetailTable WHERE tableid=" + t)));
        }
    }

    [Fact]
    public void ManagerJobsRefuseEmployeesAndStrangers()
    {
        // No job gets the parameters it would need, because the role check answers first, as
        // doissue and anaexcel show.
        string[] jobs = { "go/salarytable_load.aspx", "go/salarytabledetail_load.aspx?tid=1", "go/doissue.aspx", "go/anaexcel.aspx", "go/salarytable_del.aspx?tableid=1", "go/salarytable_setstatus.aspx?tableid=1", "go/admin_confirmsalary_load.aspx?tableid=1&id=1" };
        foreach (string job in jobs)
        {
            // A logged-in employee gets notauth, and a fresh client with no cookies gets notlogin.
            Assert.Equal("notauth", (string)site.As("employee").Json(job)["result"]);
            Assert.Equal("notlogin", (string)new Client(site).Json(job)["result"]);
        }
        // salary_load also serves employees, so only the anonymous case is checked.
        Assert.Equal("notlogin", (string)new Client(site).Json("go/salary_load.aspx")["result"]);
    }
}
