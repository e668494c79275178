/*
 * Backs up the SQL Server database named in the "Connection" connection string to a timestamped
 * .bak file under dbbak/, then zips that file and returns JSON naming the zip. Page_Load runs the
 * login check, writing notauth unless the account type is "3", and then writes doBackup's result.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;

using System.Web.UI.WebControls;
using LitJson;
using ICSharpCode.SharpZipLib.Zip;

public partial class go_databak : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
            JsonData result = userclass.checkUserLogin_json();
            if (result["login"].ToString() == "yes")
            {
                if (result["accounttype"].ToString() != "3")
                {
                    tools.writeMessage("{\"result\":\"notauth\"}");
                }
            }
            else
            {
                tools.writeMessage("{\"result\":\"notlogin\"}");
            }

            tools.writeMessage(doBackup());
        }
        protected string doBackup()
        {
        string dbname = getDBName();
        string json = "";
        string filePath = Server.MapPath("dbbak/");
        // The 14-digit yyyyMMddHHmmss stamp makes names sort by time. Two backups in the same
        // second would get the same name.
        string fileName = dbname + "_dbbak_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";

        

        try
        {
           
            
            // BACKUP DATABASE is executed by the SQL Server service, so the folder mapped on the
            // web server must also be reachable and writable by that service.
            SqlHelper.ExecuteSql("backup database "+dbname+" to  disk='" + filePath + fileName + "'");
            ICSharpCode.SharpZipLib.Zip.ZipFile z;
            z=ZipFile.Create(filePath+fileName+".zip");
            using (z)
            {
                z.BeginUpdate();
                z.SetComment("工资查查数据库备份,备份日期:"+DateTime.Now+",示例科技提供技术支持与软件升级服务");
                z.Add(filePath + fileName);
                // Compression errors are reported separately here. Failures in the backup
                // statement or in creating the zip fall to the outer catch. The .bak file is left
                // beside the zip in both cases.
                try
                {
                    z.CommitUpdate();
                    
                    json = "{\"result\":\"ok\",\"file\":\"" + fileName + ".zip\"}";

                }
                catch (Exception )
                {

                    json = "{\"result\":\"err\",\"file\":\"压缩时出现错误\"}";

                }


            }


          }
        catch (System.Exception)
        {

            string msg = "备份时出现错误";
          
            json = "{\"result\":\"err\",\"msg\":\"" + msg + "\"}";
           

        }
        return json;

    }

    /// <summary>
    /// Takes the text after "Initial Catalog=" up to the next ';'. For example, "Data
    /// Source=s;Initial Catalog=Pay;User ID=u" gives "Pay". If no ';' follows the name, IndexOf
    /// returns -1 and Substring throws.
    /// </summary>
    protected string getDBName()
    {

        string target_ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Connection"].ToString();
        string operSplit = "Initial Catalog=";
        string dbname = target_ConnectionString.Substring(target_ConnectionString.IndexOf(operSplit) + operSplit .Length);

        dbname = dbname.Substring(0, dbname.IndexOf(';'));
        return dbname;

    }
}
