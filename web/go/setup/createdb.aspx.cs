/*
 * Sets up the site's database in one of two posted modes: script creates a new SQL Server database
 * with its tables, and attach points the site at an existing one. Each mode first test-opens a
 * connection built from the posted server, login and database fields. On success it stores a
 * connection string to the named database as the Connection entry of web.config. Results go back
 * as JSON with a result code such as ok, connerr, dbnamerepeat, err or createtableerr, and on
 * failures msg holds the exception text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using LitJson;
using System.Configuration;
using System.Web.Configuration;

using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;

public partial class go_setup_createdb : System.Web.UI.Page    
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (tools.getWebConfigKeyContent("reg") != "1")
        {
            tools.writeMessage("{\"result\":\"notreg\"}");
        }

        if (tools.getWebConfigKeyContent("setup") == "1")
        {
            tools.writeMessage("{\"result\":\"setuped\"}");
        }

        // Any other dbmode value, including none, writes no reply here.
        if (Request.Form["dbmode"] == "script")
        {
            tools.writeMessage(createDB().ToJson());
        }
        else if (Request.Form["dbmode"] == "attach")
        {
            tools.writeMessage(setConn().ToJson());
        }
    }

    protected JsonData setConn()
    {
        string DBMode = Request["DBMode"];
        string Integrated_Security = Request.Form["Integrated_Security"];
        string serverip = Request.Form["serverip"];
        string dbusername = Request.Form["dbusername"];
        string dbpwd = Request.Form["dbpwd"];
        string dbname = Request.Form["dbname"];//要创建的数据库名



        string strConnection;
        // The posted values go into the string as given, so Integrated Security also comes
        // straight from the form.
        strConnection = "Data Source=" + serverip + ";Initial Catalog=" + dbname + ";Persist Security Info=True;User ID=" + dbusername + ";password=" + dbpwd + ";Integrated Security=" + Integrated_Security;


        JsonData ret = new JsonData();


        // An unreachable server or a missing database stops here with connerr, before web.config
        // is touched.
        JsonData o = testConn(strConnection);
        if (o["result"].ToString() == "err")
        {
            ret["result"] = "connerr";
            ret["msg"] = o["msg"];
            return ret;
        }



        Configuration configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(System.Web.HttpContext.Current.Request.ApplicationPath);
        AppSettingsSection app = (AppSettingsSection)configuration.GetSection("appSettings");
        
        configuration.ConnectionStrings.ConnectionStrings["Connection"].ConnectionString = strConnection;
        //存盘   
        configuration.Save();

        ret["result"] = "ok";
        return ret;
    }

    protected JsonData createDB()
    {
        string DBMode = Request["DBMode"];
        string Integrated_Security = Request.Form["Integrated_Security"];
        string serverip = Request.Form["serverip"];
        string dbusername = Request.Form["dbusername"];

        string dbpwd = Request.Form["dbpwd"];
        string dbpath = Request.Form["dbpath"];//mdf文件存放路径
        string dbname = Request.Form["dbname"];//要创建的数据库名

  
        string strConnection;
        // Connects to master, since the target database does not exist yet.
        strConnection = "Data Source=" + serverip + ";Initial Catalog=master;Persist Security Info=True;User ID=" + dbusername + ";password=" + dbpwd + ";Integrated Security="+ Integrated_Security;

        JsonData ret = new JsonData();

        bool isErr = false;

        JsonData o = testConn(strConnection);
        if (o["result"].ToString() == "err")
        {
            ret["result"] = "connerr";
            ret["msg"] = o["msg"];
            return ret;
        }

        SqlConnection myConn = new SqlConnection(strConnection);
        myConn.Open();

        SqlCommand myCmd = new SqlCommand("SELECT name FROM master.dbo.sysdatabases WHERE name = @dbname", myConn);
        myCmd.Parameters.AddWithValue("@dbname", dbname ?? "");
        SqlDataReader reader = myCmd.ExecuteReader();
        // Any returned row means the name is taken, which gives dbnamerepeat.
        if (reader.Read())
        {
            isErr = true;
            ret["result"] = "dbnamerepeat";
        }
        // The reader must be closed before the same connection runs the CREATE statement.
        reader.Close();
        if (isErr)
        {
            myConn.Close();
            return ret;
        }

        // For dbpath D:\data and dbname shop these are D:\data\shop.mdf and D:\data\shop_log.LDF.
        string mdffile = dbpath + "\\" + dbname + ".mdf";
        string ldffile = dbpath + "\\" + dbname + "_log.LDF";

        // The name is escaped twice. Doubling ] keeps it inside the bracketed identifier, so a]b
        // becomes [a]]b]. Doubling ' keeps it inside the N'...' logical file names.
        string nameId = (dbname ?? "").Replace("]", "]]");
        string nameText = (dbname ?? "").Replace("'", "''");

        try
        {
            // Clearing drops the @dbname parameter from the lookup before the command is reused.
            myCmd.Parameters.Clear();
            // The data file starts at 5 MB and the log at 12 MB, both growing by 10%, with a
            // case-insensitive Chinese collation.
            myCmd.CommandText = "CREATE DATABASE [" + nameId + "]  ON (NAME = N'" + nameText + "_Data', FILENAME = N'" + mdffile.Replace("'", "''") + "' , SIZE = 5, FILEGROWTH = 10%) LOG ON (NAME = N'" + nameText + "_Log', FILENAME = N'" + ldffile.Replace("'", "''") + "' , SIZE = 12, FILEGROWTH = 10%) COLLATE Chinese_PRC_CI_AS";
            myCmd.ExecuteNonQuery();
        }
        catch (Exception ee)
        {
            isErr = true;
            ret["msg"] = ee.ToString();
            ret["result"] = "err";
            
        }

        if (isErr)
        {
            myConn.Close();
            return ret;            
        }

        // Tables are created over the master connection still open here, and the database name
        // reaches the script only through its $DBName$ placeholder.
        JsonData o1 = createTable(myConn, dbname);
        myConn.Close();

        // A failed table script returns createtableerr, leaving the new database in place and
        // web.config unchanged.
        if (o1["result"].ToString() !="ok")
        {
            ret["result"] = "createtableerr";
            ret["msg"] = o1["msg"];
            return ret;
        }
        else
        {
            ret["result"] = "ok";
        }







        Configuration configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(System.Web.HttpContext.Current.Request.ApplicationPath);
        AppSettingsSection app = (AppSettingsSection)configuration.GetSection("appSettings");

        string NewConnection;
        // This is the same string as the test connection, except that Initial Catalog now names
        // the new database instead of master.
        NewConnection = "Data Source=" + serverip + ";Initial Catalog=" + dbname + ";Persist Security Info=True;User ID=" + dbusername + ";password=" + dbpwd + ";Integrated Security=" + Integrated_Security;
        configuration.ConnectionStrings.ConnectionStrings["Connection"].ConnectionString = NewConnection;
        //存盘   
        configuration.Save();

        return ret;

    }

    /// <summary>
    /// Opens and closes a connection only to prove it works, returning ok, or err with the
    /// exception text. Callers read only the result and msg keys.
    /// </summary>
    protected JsonData testConn(string connection)
    {
        JsonData ret = new JsonData();
        SqlConnection conn = new SqlConnection(connection);   

        try
        {
            conn.Open();
            conn.Close();
            ret["result"] = "ok";
        }
        catch (Exception e)
        {
            ret["result"] = "err";
            ret["msg"] = e.ToString();
        }

    

        return ret;
    }

    protected JsonData createTable(SqlConnection oConn,string dbname)
    {
        JsonData ret = new JsonData();

        // sql.txt is resolved relative to this page's folder, and its whole text runs as a single
        // command.
        string sql = System.IO.File.ReadAllText(Server.MapPath("sql.txt"));
        sql = sql.Replace("$DBName$", dbname.Replace("]", "]]"));
 
        SqlCommand cmd = new SqlCommand(sql, oConn);
        try 
        { 
            cmd.ExecuteNonQuery();
            ret["result"] = "ok";        
        }        
        catch(Exception e) 
        { 
            ret["result"] = "err";
            ret["msg"] = e.ToString();
        }        

        return ret;
    }


}
