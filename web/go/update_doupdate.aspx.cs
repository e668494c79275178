/*
 * Applies a downloaded update package to the running site. After the login check, Page_Load
 * unpacks temp/gzccupdate.zip into temp/file/caltadex/ with Decompress. checkVersion then compares
 * serial numbers from the package's updateconfig.txt with web.config, and doUpdate applies the
 * package before the unpack folder is removed. doUpdate reads updateconfig.txt again and, in
 * order, copies the unpacked tree over the site root, deletes listed files and folders, runs
 * listed SQL, requests listed pages over HTTP, and writes appSettings including the new sn and
 * version. Progress and caught exceptions go to tools.writeLog, and results reach the client as
 * small JSON objects through tools.writeMessage.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Collections;
using System.Configuration;

public partial class go_update_doupdate : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //判断用户是否登陆
        LitJson.JsonData data = userclass.checkUserLogin_json();
        // The check uses two fields from checkUserLogin_json: login must be "yes" and accounttype
        // must be "3"; otherwise a notlogin or notauth JSON result is written.
        if (data["login"].ToString() == "yes")
        {
            //判断用户权限（管理员）
            if (data["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");
        }


        // Marks the start of a run in the log; doUpdate writes the closing separator line.
        tools.writeLog("", "\r\n---------------开始更新--------------------\r\n");

        //解压文件
        try {
            // Server.MapPath resolves these against this page's folder, the same folder where
            // update_down.aspx writes the downloaded zip to the same relative path.
            Decompress(Server.MapPath("temp/gzccupdate.zip"), Server.MapPath("temp/file/caltadex/"));
            tools.writeLog("", "解压完成");
        } catch (Exception diliveException) {
            // An archive entry that would land outside the target folder makes Decompress throw an
            // IOException, which is logged and reported here as the unpack step.
            tools.writeLog("", "解压时发生错误，" + diliveException.ToString());
            tools.writeMessage("{\"result\":\"err\",\"step\":\"解压时发生错误\"}");
        }

        //检索：版本、SN
        LitJson.JsonData versiondata = checkVersion();
        // Any result other than ok (currisnew, or minsnover with its minsn) is sent back as is,
        // after the unpacked copy has been deleted.
        if (versiondata["result"].ToString() != "ok") {
            Directory.Delete(Server.MapPath("temp/file/caltadex/"), true);
            tools.writeMessage(versiondata.ToJson());
        }

        //覆盖、删除文件和目录；执行sql；写新的版本信息
        doUpdate();


        //删除升级目录（caltadex）
        Directory.Delete(Server.MapPath("temp/file/caltadex/"), true);
        tools.writeMessage("{\"result\":\"ok\"}");

    }
    //检索数据库版本和sn
    protected LitJson.JsonData checkVersion()
    {
        // Only the integer sn values decide the result; the version strings are only written to
        // the log.
        LitJson.JsonData data = new LitJson.JsonData();
        //检索升级配置文件
        string updateconfigtext = File.ReadAllText(Server.MapPath("temp/file/caltadex/updateconfig.txt"));
        LitJson.JsonData updateconfig = LitJson.JsonMapper.ToObject(updateconfigtext);


        //检索当前服务器版本和序列号
        string nowversion = tools.getWebConfigKeyContent("version");
        int nowsn =Convert.ToInt32(tools.getWebConfigKeyContent("sn"));

        //从网站配置文件获取的升级后的版本和序列号
        int updatesn = Convert.ToInt32(updateconfig["sn"].ToString());
        int minusn = Convert.ToInt32(updateconfig["minsn"].ToString());

        tools.writeLog("", "从" + nowversion + "["+ nowsn.ToString() + "]更新到" + updateconfig["version"].ToString() + "[" + updateconfig["sn"].ToString() + "]");

        // Example: installed sn 5, package sn 8 and minsn 4 give ok; the same with minsn 6 gives
        // minsnover and reports 6; a package sn of 5 or lower gives currisnew whatever minsn is.
        if (nowsn < updatesn)
        {
            if (nowsn >= minusn)
            {
                data["result"] = "ok";
            }
            else
            {
                data["result"] = "minsnover";
                data["minsn"] = minusn;
            }
        }
        else
        {
            data["result"] = "currisnew";
        }

        return data;
    }
    //更新系统
    public void doUpdate()
    {
        //检索升级配置文件
        string updateconfigtext = File.ReadAllText(Server.MapPath("temp/file/caltadex/updateconfig.txt"));
        // The config is parsed again here; its array keys (delfile, delfolder, sql, runfile,
        // webconfig) are walked by Count, and copyfile, sn and version are read as single values.
        LitJson.JsonData updateconfig = LitJson.JsonMapper.ToObject(updateconfigtext);

        // delfile and delfolder entries are appended to this root path by plain string
        // concatenation, so they are written as paths following the root folder.
        string rootpath = Server.MapPath("/");
        string srcpath = Server.MapPath("temp/file/caltadex/");
        string filepath = "";

        //复制文件
        if (updateconfig["copyfile"].ToString() == "1") 
        {
            // Only when copyfile is the string "1" is the unpacked tree copied over the site root,
            // overwriting same-named files and leaving all other files in place.
            DirectoryInfo source = new DirectoryInfo(srcpath);
            DirectoryInfo destination = new DirectoryInfo(rootpath);

            try {
                CopyDirectory(source, destination);
                tools.writeLog("", "覆盖文件完成");
            }
            catch (Exception diliveException)
            {
                tools.writeLog("", "覆盖文件时发生错误，" + diliveException.ToString());
                tools.writeMessage("{\"result\":\"err\",\"step\":\"覆盖文件时发生错误\"}");
            }
        }

        //删除文件
        for (int i = 0; i < updateconfig["delfile"].Count; i++) {
            // File.Delete raises no error when the file is absent, so a listed file that is
            // already gone is logged as done.
            filepath = rootpath + updateconfig["delfile"][i].ToString();
            try
            {
                File.Delete(filepath);
                tools.writeLog("", "删除文件完成");
            }
            catch (Exception diliveException)
            {
                tools.writeLog("", "删除文件时发生错误，" + diliveException.ToString());
                tools.writeMessage("{\"result\":\"err\",\"step\":\"删除文件时发生错误\"}");
            }
        }

        //删除目录
        for (int i = 0; i < updateconfig["delfolder"].Count; i++)
        {
            filepath = rootpath + updateconfig["delfolder"][i].ToString();
            try
            {
                // Unlike File.Delete, Directory.Delete throws for a missing folder, and the
                // recursive flag removes everything inside it.
                Directory.Delete(filepath, true);
                tools.writeLog("", "删除目录完成");
            }
            catch (Exception diliveException)
            {
                tools.writeLog("", "删除目录时发生错误，" + diliveException.ToString());
                tools.writeMessage("{\"result\":\"err\",\"step\":\"删除目录时发生错误\"}");
            }
        }

        //执行sql语句
        ArrayList myList = new ArrayList();
        // All statements are collected first and passed to SqlHelper.ExecuteSqlTran in one call;
        // an empty sql array skips the call.
        for (int i = 0; i < updateconfig["sql"].Count; i++)
        {
            myList.Add(updateconfig["sql"][i].ToString());   
        }
        if (myList.Count > 0) {
            try
            {
                SqlHelper.ExecuteSqlTran(myList);
                tools.writeLog("", "执行sql完成");
            }
            catch (Exception diliveException)
            {
                tools.writeLog("", "执行sql时发生错误，" + diliveException.ToString());
                tools.writeMessage("{\"result\":\"err\",\"step\":\"执行sql时发生错误\"}");
            }
        }


        //执行一些语句
        string nowhost = "http://" + System.Web.HttpContext.Current.Request.Url.Host.ToString();
        string[] runfile = updateconfig["runfile"].ToString().Split(';');
        for (int i = 0; i < updateconfig["runfile"].Count; i++)
        {
            // Each runfile entry is a site-relative path requested over plain http on the current
            // request's host; a failure here is only logged with its URL, and no error result is
            // written.
            filepath = nowhost + "/" + updateconfig["runfile"][i].ToString();
            try
            {
                tools.getWebContent(filepath, true, "");
                tools.writeLog("", "执行文件完成");
            }
            catch (Exception diliveException)
            {
                tools.writeLog("", "执行文件" + filepath + "时发生错误，" + diliveException.ToString());
            }
        }


        //更新web.config
        string[] webconfigs = updateconfig["webconfig"].ToString().Split(';');
        string[] webconfig = new string[2];

        // Open root web config file
        System.Configuration.Configuration rootWebConfig = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(Request.ApplicationPath);
        // Get section
        System.Configuration.AppSettingsSection rootWebConfigAppSection = (System.Configuration.AppSettingsSection)rootWebConfig.GetSection("appSettings");
        
        for (int i = 0; i < updateconfig["webconfig"].Count; i++)
        {
            // The split stops at the first colon, so "key:a:b" gives key "key" and value "a:b"; an
            // existing key has its value replaced, and a new key is added.
            webconfig = updateconfig["webconfig"][i].ToString().Split(new char[] { ':' }, 2);

            if (rootWebConfigAppSection.Settings[webconfig[0]] == null)
            {
                rootWebConfigAppSection.Settings.Add(webconfig[0], webconfig[1]);
            }
            else
            {
                rootWebConfigAppSection.Settings[webconfig[0]].Value = webconfig[1];
            }
        }

        // sn and version are set after the listed entries, so they win over any webconfig entries
        // with the same keys.
        rootWebConfigAppSection.Settings["sn"].Value = updateconfig["sn"].ToString();
        rootWebConfigAppSection.Settings["version"].Value = updateconfig["version"].ToString();
        try {
            // None of the appSettings changes reach disk until Save; saving web.config normally
            // makes ASP.NET restart the application.
            rootWebConfig.Save();
            tools.writeLog("", "升级完成，系统已经升级到" + updateconfig["version"].ToString() + "版本");
        }
        catch (Exception webconfigexception) {
            tools.writeLog("", "保存webconfig时发生错误，" + webconfigexception.ToString());
            tools.writeMessage("{\"result\":\"err\",\"step\":\"保存webconfig时发生错误\"}");
        }

        tools.writeLog("", "\r\n------------------------------------------\r\n");

    }

    /// <summary>
    /// Recursively copies the source tree into destination. It creates each missing destination
    /// folder, copies every file with overwrite on, then recurses into each subfolder; destination
    /// files with no counterpart in the source are kept.
    /// </summary>
    public void CopyDirectory(DirectoryInfo source, DirectoryInfo destination){
        if (!destination.Exists){
            destination.Create();
        }

        // 复制所有文件
        FileInfo[] files = source.GetFiles();
        foreach (FileInfo file in files) {
            file.CopyTo(System.IO.Path.Combine(destination.FullName, file.Name), true);
        }

        // 处理所有子目录
        DirectoryInfo[] dirs = source.GetDirectories();
        foreach (DirectoryInfo dir in dirs)    {
            string destinationDir = System.IO.Path.Combine(destination.FullName, dir.Name);
            // Call CopyDirectory() recursively.
            CopyDirectory(dir, new DirectoryInfo(destinationDir));
        }
    }

    //解压缩操作
    public static void Decompress(string GzipFile, string targetPath)
    { 
        // Entry names are appended directly to targetPath, so targetPath must end with a
        // separator, as temp/file/caltadex/ does.
        string parentTargetPath = targetPath;

        if (!Directory.Exists(parentTargetPath)){
            Directory.CreateDirectory(parentTargetPath);
        }
        string curTargetDir = parentTargetPath;


        byte[] data = new byte[2048];
        int size = 2048;
        ZipEntry theEntry = null;
        using (ZipInputStream zipInStream = new ZipInputStream(File.OpenRead(GzipFile)))
        {
            // Each entry's full path must start with the full target path. An entry named ../x.txt
            // resolves outside caltadex and throws before anything is written.
            while ((theEntry = zipInStream.GetNextEntry()) != null)
            {
                //解压路径须在目标目录之内
                if (!Path.GetFullPath(curTargetDir + theEntry.Name).StartsWith(Path.GetFullPath(parentTargetPath)))
                {
                    throw new IOException("压缩包内的路径超出了解压目录：" + theEntry.Name);
                }
                if (theEntry.IsDirectory)
                {
                    if (!Directory.Exists(curTargetDir + theEntry.Name))
                    {
                        Directory.CreateDirectory(curTargetDir + theEntry.Name);
                    }
                }
                else if (theEntry.Name != String.Empty)
                {
                    // Parent folders are created here even when the archive has no directory entry
                    // for them.
                    Directory.CreateDirectory(Path.GetDirectoryName(curTargetDir + theEntry.Name));
                    using (FileStream streamWriter = File.Create(curTargetDir + theEntry.Name))
                    {
                        while (true)
                        {
                            // The entry's decompressed bytes are copied in 2048-byte chunks until
                            // Read returns 0 at the end of this entry.
                            size = zipInStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                        streamWriter.Close();
                    }
                }
            }
            zipInStream.Close();
        }
    }

}
