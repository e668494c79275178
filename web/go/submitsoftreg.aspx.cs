/*
 * Registers this installation with the platform service and stores the credentials it returns.
 * Page_Load reports reged when the reg setting is "1" and then calls doReg. While reg is "0",
 * doReg checks the query fields, fixes the binding to the local CPU id and calls regaddr. On
 * result ok it writes reg, regcode, des_key, des_iv and signkey to web.config and the returned
 * publickey to publickey.config; any other reg value answers reged.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using LitJson;
using System.Web.Configuration;

public partial class go_submitsoftreg : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (tools.getWebConfigKeyContent("reg") == "1")
        {
            tools.writeMessage("{\"result\":\"reged\"}");
        }

        doReg();
    }

    protected void doReg()
    {
        JsonData jd = new JsonData();
        string reg = tools.getWebConfigKeyContent("reg");
        if (reg == "0")
        {
            string regname = Request.QueryString["regname"];
            string regmode = Request.QueryString["regmode"];
            string mob = Request.QueryString["mob"];
            // The posted regmode and regmodeinfo are overwritten, so this path binds to the CPU id
            // from CpuInfoObject.
            regmode = "cpu";
            string regmodeinfo = Request.QueryString["regmodeinfo"];
            regmodeinfo = CpuInfoObject.GetCpuID();
            string email = Request.QueryString["email"];

            // These results are replaced when jd is reassigned from the service response, so the
            // reply reflects that response.
            if (string.IsNullOrEmpty(regname))
            {
                jd["result"] = "nullvalue";
                jd["msg"] = "注册人不能为空";
            }
            else if (string.IsNullOrEmpty(regmode))
            {
                jd["result"] = "nullvalue";
                jd["msg"] = "请选择绑定类型";
            }
            else if (string.IsNullOrEmpty(regmodeinfo))
            {
                jd["result"] = "nullvalue";
                jd["msg"] = "绑定内容不能为空";
            }
            else if (string.IsNullOrEmpty(email))
            {
                jd["result"] = "nullvalue";
                jd["msg"] = "注email不能为空";
            }
            else
            {
                jd["result"] = "ok";
            }


            string platformaddr = soft.addr("regaddr");      

            // The service receives regname, cpu, the CPU id, email and mob as query fields.
            platformaddr = platformaddr + "?regname=" + regname + "&regmode=" + regmode + "&regmodeinfo=" + regmodeinfo + "&email=" + email + "&mob=" + mob;
            string respStr = tools.getWebContent(platformaddr, true, "");
            // A body that is not JSON makes JsonMapper throw, and a body without a result key
            // fails on the lookup below.
            jd = JsonMapper.ToObject(respStr);
            if (jd["result"].ToString() == "ok")
            {
                Configuration config = WebConfigurationManager.OpenWebConfiguration(Request.ApplicationPath);
                AppSettingsSection appsetting = (AppSettingsSection)config.GetSection("appSettings");
                // Setting reg to "1" makes later requests take the reged branch in both Page_Load
                // and doReg.
                if (appsetting.Settings["reg"] == null)
                {
                    appsetting.Settings.Add("reg", "1");
                }
                else
                {
                    appsetting.Settings["reg"].Value = "1";
                }

                //regcode
                if (appsetting.Settings["regcode"] == null)
                {
                    appsetting.Settings.Add("regcode", jd["regcode"].ToString());
                }
                else
                {
                    appsetting.Settings["regcode"].Value = jd["regcode"].ToString();
                }

                //des_key
                if (appsetting.Settings["des_key"] == null)
                {
                    appsetting.Settings.Add("des_key", jd["des_key"].ToString());
                }
                else
                {
                    appsetting.Settings["des_key"].Value = jd["des_key"].ToString();
                }

                //des_iv
                if (appsetting.Settings["des_iv"] == null)
                {
                    appsetting.Settings.Add("des_iv", jd["des_iv"].ToString());
                }
                else
                {
                    appsetting.Settings["des_iv"].Value = jd["des_iv"].ToString();
                }

                //signkey
                if (appsetting.Settings["signkey"] == null)
                {
                    appsetting.Settings.Add("signkey", jd["signkey"].ToString());
                }
                else
                {
                    appsetting.Settings["signkey"].Value = jd["signkey"].ToString();
                }


                // All five settings are saved before the public key file is written, so a failed
                // file write leaves the settings already saved.
                config.Save();

                //更改publickey文件
                System.IO.File.WriteAllText(Server.MapPath("/publickey.config"), jd["publickey"].ToString());
                
            }
        }
        else
        {
            jd["result"] = "reged";
        }
        
        tools.writeMessage(jd.ToJson());
    }
}
