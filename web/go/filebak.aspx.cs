/*
 * Zips the web root's files and folders into a timestamped archive in the dbbak folder, then
 * replies with JSON that names the file or describes the error. Page_Load checks login and account
 * type 3 before calling doBackup. doBackup creates the archive with SharpZipLib and calls the
 * recursive CopyDirectory to queue entries between BeginUpdate and CommitUpdate.
 */
using System;

public class go_filebak : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected void Page_Load(object sender, EventArgs e)
    {
        LitJson.JsonData loginjs = userclass.checkUserLogin_json();
        if (loginjs["login"].ToString() == "yes")
        {
            if (loginjs["accounttype"].ToString() != "3")
            {
                tools.writeMessage(@"{""result"":""notauth""}");
            }
        }
        else
        {
            tools.writeMessage(@"{""result"":""notlogin""}");
        }

        doBackup();
    }

    protected void doBackup()
    {
        LitJson.JsonData json = new LitJson.JsonData();
        string servDir = Server.MapPath("") + "\\";
        // The timestamp is fourteen digits, from the year down to the second.
        string fileName = "gzcc_filebak_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
        // This is the same dbbak folder that CopyDirectory skips, so earlier archives are not
        // packed into new ones.
        string outPath = servDir + "\\dbbak\\" + fileName;
        using (ICSharpCode.SharpZipLib.Zip.ZipFile zip =
         ICSharpCode.SharpZipLib.Zip.ZipFile.Create(outPath))
        {
            zip.BeginUpdate();
            zip.SetComment("工资查查web目录备份,备份日期:" + System.DateTime.Now.ToString() + ",北京亦卓科技提供技术支持与软件升级服务");
            string source = Server.MapPath("");
            System.IO.DirectoryInfo sourceInfo = new System.IO.DirectoryInfo(source);
            CopyDirectory(sourceInfo, zip);
            try
            {
                // Queued entries are written only when the update is committed. A failure here
                // gives result "err" with the exception text in msg. Exceptions from Create or
                // CopyDirectory are not caught by this try.
                zip.CommitUpdate();
                json["result"] = "ok";
                json["file"] = fileName;
            }
            catch(Exception ex)
            {
                json["result"] = "err";
                json["msg"] = ex.ToString();
            }

        }
        tools.writeMessage(json.ToJson());
    }

    /// <summary>
    /// Adds every file in source, then for each subfolder adds a directory entry and recurses into
    /// it. A folder named dbbak, compared case-insensitively, is skipped whole at any depth,
    /// including its files and subfolders.
    /// </summary>
    public void CopyDirectory(System.IO.DirectoryInfo source, ICSharpCode.SharpZipLib.Zip.ZipFile zip)
    {
        System.IO.FileInfo[] files = source.GetFiles();
        if(source.Name.ToLower()!="dbbak")
        {
            foreach (System.IO.FileInfo file in files)
            {
                zip.Add(file.FullName);
            }
            System.IO.DirectoryInfo[] subdirs = source.GetDirectories();
            foreach (System.IO.DirectoryInfo dir in subdirs)
            {
                zip.AddDirectory(dir.FullName);
                CopyDirectory(dir, zip);
            }
        }
    }
}
