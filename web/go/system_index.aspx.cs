/*
 * Renders the system administration page. Page_Load checks the power and setup configuration keys
 * and the caller's login, then fills the sysinfo element with HTML built by getSysInfo. getSysInfo
 * decrypts the registration value from configuration and gathers runtime, host and request details
 * into a JSON object. It also tests whether a file can be written, then assembles tab panels for
 * system info, backup, licensing, home address, registration, email and invoice settings.
 * GetRootURI and GetRootPath supply the site's base URL and physical root for that report, and the
 * same method can return the collected details as JSON instead of HTML.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public partial class go_system_index : System.Web.UI.Page
{
    /// <summary>
    /// Repeats the power and setup checks used by the entry page, then applies an account check
    /// before the report is built.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {



        if (tools.getWebConfigKeyContent("power") == "0")
        {
            tools.writeMessage("系统关闭");
        }
        // The redirect target is relative, so it resolves against this page's folder.
        if (tools.getWebConfigKeyContent("setup") != "1")
        {
            Response.Redirect("setup/default.aspx");
        }
        // Only a logged-in account whose accounttype is exactly "3" passes; every other type gets
        // notauth, and a logged-out caller gets notlogin.
        LitJson.JsonData UserData = userclass.checkUserLogin_json();
        if (UserData["login"].ToString() == "yes")
        {
            if (UserData["accounttype"].ToString() != "3")
            {
                tools.writeMessage("{\"result\":\"notauth\"}");
            }
        }
        else
        {
            tools.writeMessage("{\"result\":\"notlogin\"}");

        };

        // Passing "text" selects the HTML rendering; any other value would return the JSON
        // instead.
        sysinfo.InnerHtml = getSysInfo("text");



    }



    /// <summary>
    /// 获取系统信息
    /// </summary>
    /// <param name="returntype">返回值类型，有两种，一种是绑定值，一种是界面</param>
    /// <returns></returns>
    protected string getSysInfo(string returntype)
    {

        string regcode = tools.getWebConfigKeyContent("regcode"); //这个函数获取注册信息内容
        soft ss = new soft();
        // Four empty slots keep indexes 0 and 2 readable when decryption fails.
        string[] regcodearr = new string[] { "", "", "", "" }; //注册信息初始化，注册码|注册名称|允许的用户数|是否注册过
        try
        {
            // Decryption or split errors are swallowed, so regcodearr keeps its empty defaults:
            // the serial and user count then render blank and the free-user banner stays hidden.
            // For a decrypted text of four lines whose third line is 30, regcodearr[2] is "30" and
            // the banner appears.
            regcode = ss.PublicKeyDecrypt(regcode); //解密
            regcodearr = regcode.Split('\n'); //分隔成数组
        }
        catch
        {
        }

        LitJson.JsonData syinfo = new LitJson.JsonData(); //给json增加一个子记录
        // Environment.Version is the CLR version, shown after the word framework in the report.
        syinfo["net"] = System.Environment.Version.ToString();

        // Stored as the number 64 or 32; the report appends the bits suffix itself.
        syinfo["is64"] = (System.Environment.Is64BitOperatingSystem) ? 64 : 32;
        syinfo["os"] = System.Environment.OSVersion.VersionString;
        syinfo["cpunum"] = System.Environment.ProcessorCount;
        // The system page size in bytes, stored as text; it goes into the JSON output only and is
        // not rendered in the HTML.
        syinfo["mem"] = System.Environment.SystemPageSize.ToString();
        syinfo["dir"] = GetRootPath();
        syinfo["urldir"] = GetRootURI(System.Web.HttpContext.Current.Request); //站点根地址，发布在子目录下时包含应用程序路径
        // MapPath with a relative path resolves against this page's virtual folder, so the probe
        // file sits in a temp folder beneath it.
        string filepath = Server.MapPath("temp/a.txt");//默认web/temp为空目录，如果可以写此文件，则说明有可写权限
        try
        {
            // Success creates or overwrites the probe file with fixed content and records 1; any
            // exception, such as a missing folder or denied access, records 0.
            System.IO.File.WriteAllText(filepath, "bbb");
            syinfo["filewrite"] = 1;

        }
        catch
        {
            syinfo["filewrite"] = 0;
        }

        // SERVER_SOFTWARE holds the web server name and version as the host reports them.
        syinfo["iis"] = Request.ServerVariables["SERVER_SOFTWARE"].ToString();
        string webaccessaddr = Request.Url.GetLeftPart(UriPartial.Path);
        webaccessaddr = Server.HtmlEncode(webaccessaddr.Substring(0, webaccessaddr.LastIndexOf('/')) + "/default.aspx");
        StringBuilder sb = new StringBuilder();

        // The banner depends on the decrypted text being exactly "30"; any other count, or a blank
        // one, omits it.
        if (regcodearr[2] == "30")
        {
            sb.Append("<br /><div class='alert alert-warning'> <button type='button' class='close' data-dismiss='alert' aria-label='Close'><span aria-hidden='true'>&times;</span></button><br /><span class='fa fa-info'> 您现在是免费用户，用户数为30个，请在软件授权中升级</span><br /></div>");
        }
        // Only this first panel carries the active class, so Bootstrap shows it first; the other
        // panels share tab-pane and are targeted by their ids.
        sb.Append("<div role='tabpanel' class='tab-pane active' id='tab_systeminfo'>");
        sb.Append("<ul class='list-group'>");
        sb.Append("<li class='list-group-item  list-group-item-success'>系统信息</li>");
        sb.Append("<li class='list-group-item'>.Net版本：framework" + syinfo["net"].ToString() + "</li>");
        sb.Append("<li class='list-group-item'>操作系统：" + syinfo["os"] + "，" + syinfo["is64"].ToString() + "位</li>");
        sb.Append("<li class='list-group-item'>CPU核心数：" + syinfo["cpunum"] + "</li>");
        sb.Append("<li class='list-group-item'>安装目录：" + syinfo["dir"] + "</li>");
        sb.Append("<li class='list-group-item'>站点根目录：" + syinfo["urldir"] + "</li>");
        sb.Append("<li class='list-group-item'>IIS版本：" + syinfo["iis"] + "</li>");

        // Compares the text form of the stored integer, so only 1 reads as writable.
        sb.Append("<li class='list-group-item'>目录读写权限：" + ((syinfo["filewrite"].ToString() == "1") ? "有" : "无") + "</li>");
        sb.Append("<li class='list-group-item'>web访问地址：<a href='" + webaccessaddr + "' target='_blank'>" + webaccessaddr + "</a></li>");
        sb.Append("</ul>");
        sb.Append("</div>");



        // The backup panel renders buttons only; the download links start with empty hrefs and,
        // like the clear buttons, start hidden, all identified by id and bttype.
        sb.Append("<div role='tabpanel' class='tab-pane' id='tab_backup'>");
        //数据备份
        sb.Append("<ul class='list-group'>");
        sb.Append("<li class='list-group-item  list-group-item-success'>数据备份</li>");
        sb.Append("<li class='list-group-item'><label>备份数据库(工资查查数据)</label><br /><button class='btn btn-success' style='width:200px' bttype='databakbt'>点击备份数据</button><a class='btn btn-info' bttype='downbakbt' id='downbakbt'  style='width:200px;display:none; margin-top:10px' href=''>下载备份文件</a><button class='btn btn-info' bttype='clearbakbt' id='clearbakbt'  style='width:200px;display:none; margin-top:10px'>清除备份文件</button></li>");
        sb.Append("<li class='list-group-item'><label>备份文件(工资查查web目录)</label><br /><button class='btn btn-success' style='width:200px' bttype='filebakbt'>点击备份文件</button><a class='btn btn-info' bttype='downfilebakbt' id='downfilebakbt'  style='width:200px;display:none; margin-top:10px' href=''>下载备份文件</a><button class='btn btn-info' bttype='clearfilebakbt' id='clearfilebakbt'  style='width:200px;display:none; margin-top:10px'>清除备份文件</button></li>");
        sb.Append("</ul>");
        sb.Append("</div>");





        sb.Append("<div role='tabpanel' class='tab-pane' id='tab_softauth'>");
        //授权
        sb.Append("<ul class='list-group'>");
        sb.Append("<li class='list-group-item  list-group-item-success'>授权信息</li>");
        // Index 0 of the decrypted registration text is shown as the serial number.
        sb.Append("<li class='list-group-item'>序列号:" + regcodearr[0] + "</li>");
        sb.Append("<li class='list-group-item'>本地工资查查版本：" + tools.getWebConfigKeyContent("version") + "</li>");
        // The latest version and, below, the SMS counts start as N/A placeholders in spans with
        // the ids newversion and smsnum.
        sb.Append("<li class='list-group-item'>最新版本：<span id='newversion'>N/A</span><br /><button bttype='checkupdatebt' class='btn btn-success' style='width:200px'>检查更新</button></li>");
        // Shows the allowed count from regcodearr[2] beside the row count of table ut returned by
        // SqlHelper.GetSingle; the expiry suffix is added only when the expiredate key is not
        // null.
        sb.Append("<li class='list-group-item'>授权用户数/已使用数：<span style='color:#3a3'>" + regcodearr[2] + "</span>个/<span style='color:#f60'>" + SqlHelper.GetSingle("SELECT COUNT(1) FROM ut").ToString() + "</span>个" + ((tools.getWebConfigKeyContent("expiredate") == null) ? "" : "，到期日期：" + tools.getWebConfigKeyContent("expiredate")) + "<br /><button class='btn btn-info' bttype='updateuserbt'  style='width:200px'>帐户升级</button></li>"); //注意数量与表名要对应，表名单数
        sb.Append("<li class='list-group-item'>短信数/已用数：<span id='smsnum'>N/A</span><br /><button class='btn btn-success' bttype='querysmsnumbt'  style='width:200px;margin-right:10px'>获取短信信息</button><button class='btn btn-info' bttype='buysmsbt' id='buysmsbt'  style='width:200px;display:none; margin-top:10px'>充值</button></li>");
        sb.Append("</ul>");
        sb.Append("</div>");


        sb.Append("<div role='tabpanel' class='tab-pane' id='tab_gzcchomeaddr'>");
        //首页地址
        sb.Append("<ul class='list-group'>");
        sb.Append("<li class='list-group-item  list-group-item-success'>首页地址</li>");
        // The home-address input is prefilled with the derived default.aspx address, and the
        // notice below repeats it as a link.
        sb.Append("<li class='list-group-item'><div class='input-group'>"+
            "      <input type='text' class='form-control' name='gzcchomeaddr' id='gzcchomeaddr' placeholder='http' value='" + webaccessaddr + "'>"+
            "<span class='input-group-btn'>"+
            "        <button class='btn btn-success'   bttype='savegzcchomeaddrbt'>提交</button>"+
            "      </span>"+
            "    </div><br /><div class='alert alert-warning'>首页地址，即部署工资查查后的首页地址，首页地址应用于：<br />1、集成工资查查到公众号的菜单中的地址,<a href='help.aspx?#wx'>查看帮助</a><br />2、工资发布短信通知中，用户点击后到达的页面<br /><strong>系统自动检查地址页为</strong><a href='" + webaccessaddr + "' target='_blank'>" + webaccessaddr + "</a></div></li>");
        sb.Append("</ul>");
        sb.Append("</div>");
        //首页地址结束
        //获取硬件信息
        string ip = Request.ServerVariables.Get("Local_Addr").ToString();
        string host = System.Web.HttpContext.Current.Request.Url.Host.ToString();
        string cpuid = CpuInfoObject.GetCpuID();
        //获取硬件信息 结束
        sb.Append("<div role='tabpanel' class='tab-pane' id='tab_softreg'>");
        //软件注册
        sb.Append("<ul class='list-group'>");
        sb.Append("<li class='list-group-item  list-group-item-success'>软件注册(免费)</li>");
        sb.Append("<li class='list-group-item'>");


        // Any reg value other than "1" renders the registration form; each branch closes the list
        // item itself.
        if (tools.getWebConfigKeyContent("reg") != "1")
        {
            sb.Append("<div class='input-group'><span class='input-group-addon'>注册人(公司名或机构名)，不可修改，请慎重填写</span><input type='text' name='regname' id='regname' value='' placeholder='公司名|机构名' class='form-control' maxlength='50' /></div>");
            sb.Append("<hr />");
            sb.Append("<div class='input-group'><span class='input-group-addon'>Email，不可修改，请慎重填写</span><input type='text' name='email' id='email' value='' placeholder='注册人email，用于接收注册信息' class='form-control' /></div>");
            sb.Append("<hr />");
            sb.Append("<button type='button' bttype='submitsoftregbt' id='submitsoftregbt' class='btn btn-success'>提交注册</button>");
            sb.Append("</li>");
        }
        else
        {
            sb.Append("<label class='alert alert-success glyphicon glyphicon-ok' style='width:100%'> 软件已经注册</label>");
            sb.Append("</li>");
        }
       
        sb.Append("</ul>");
        sb.Append("</div>");

        sb.Append("<div role='tabpanel' class='tab-pane' id='tab_emailpost'>");
        //EMAIL设置
        sb.Append("<ul class='list-group'>");
        sb.Append("<li class='list-group-item  list-group-item-success'>系统设置</li>");
        sb.Append("<li class='list-group-item'>");

        // The key is tested only for presence, which decides the "set" badge; the credential
        // inputs below carry no value attribute, so this method does not write stored settings
        // into the page.
        if (tools.getWebConfigKeyContent("emailpost") !=null && tools.getWebConfigKeyContent("emailpost") != "")
        {
            sb.Append("<label>Email服务器设置<span class='label label-success'>(已设置)</span></label>");

           

        }
        else
        {
            sb.Append("<label>Email服务器设置</label>");
            
        }
        sb.Append("<div>email服务器用于用户发送工资到自己的邮箱的smtp服务器</div>");
        sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon' style='width:200px'>email帐户</span><input type='email' class='form-control' id='emailpost_email' maxlength='50' /></div>");
        sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon' style='width:200px'>密码</span><input type='password' class='form-control' id='emailpost_pwd' maxlength='50' /></div>");
        sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon' style='width:200px'>smtp服务器地址</span><input type='email' class='form-control' id='emailpost_smtp' maxlength='50' placeholder='形如smtp.aaa.com' /></div>");
        sb.Append("<button class='btn btn-success' style='margin-top:1rem' bttype='saveemailpostbt'>保存设置</button>");
        sb.Append("<button class='btn btn-info' style='margin-top:1rem;margin-left:2rem' bttype='testemailpostbt'>测试发送</button>");
        sb.Append("</li>");
        sb.Append("</ul>");
        sb.Append("</div>");

        sb.Append("<div role='tabpanel' class='tab-pane' id='tab_invoiceandexpress'>");
        sb.Append("<ul class='list-group'>");
        sb.Append("<li class='list-group-item  list-group-item-success'>发票与快递信息</li>");
        sb.Append("<li class='list-group-item'>");

            // Invoice and delivery inputs are rendered empty, with maxlength limits of 50, 100 or
            // 200 characters.
            sb.Append("<label style='margin:1rem'>发票信息</label>");
            sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon' style='width:200px'>发票抬头</span><input type='text' class='form-control' id='invoice_title' maxlength='50' /></div>");
            sb.Append("<div class='input-group'  style='width:600px'><span class='input-group-addon'  style='width:200px'>纳税人识别号</span><input type='text' class='form-control'   id='invoice_code'  maxlength='50' /></div>");
            sb.Append("<div class='input-group'  style='width:600px'><span class='input-group-addon'  style='width:200px'>购买方地址/电话/联系人</span><input type='text' class='form-control'  id='invoice_addr'  maxlength='200' /></div>");
            sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon'  style='width:200px'>购买方开户行/银行帐号</span><input type='text' class='form-control'   id='invoice_bank'  maxlength='100'></div>");
            sb.Append("<label style='margin:1rem'>快递信息</label>");
            sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon'  style='width:200px'>收件人</span><input type='text' class='form-control' maxlength='50' id='express_linkman' /></div>");
            sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon'  style='width:200px'>收件人手机</span><input type='text' class='form-control'  maxlength='50' id='express_tel' /></div>");
            sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon'  style='width:200px'>收件地址</span><input type='text' class='form-control'  maxlength='200' id='express_addr' /></div>");
            sb.Append("<br />");
            sb.Append("<div class='input-group' style='width:600px'><span class='input-group-addon'  style='width:200px'>其它说明</span><input type='text' class='form-control' id='memo'  maxlength='200' id='memo'></div>");
            sb.Append("<button class='btn btn-success' style='margin:2rem;margin-left:0px' bttype='submitinvoicebt'>提交</button>");
            sb.Append("<button class='btn btn-link glyphicon glyphicon-info-sign' style='margin:2rem;margin-left:0px' bttype='invoicequerybt'>查询已提交的发票与快递信息</button>");
            sb.Append("<div class='alert alert-warning'>在您购买工资查查产品或服务后，我们会在3个到5个工作日内根据您的发票信息开具发票，并快递至您填写的地址<br />请务必仔细填写！<br />如果发现填写错误了，重新提交即可。</div>");
        
        sb.Append("</li>");

        sb.Append("</ul>");
        sb.Append("</div>");


        //读取服务器配置信息到前端页面
        sb.Append("<script>var softconfig=" + tools.getWebContent(soft.addr("softconfig"), true, "") + "</script>");

        // Any returntype other than "text" returns the collected details as JSON, which leaves out
        // the registration data, the web address and the softconfig script just appended.
        if (returntype == "text")
        {
            return sb.ToString();
        }
        else
        {

            return syinfo.ToJson();
        }

    }

    /// <summary> 
    /// 获取站点根URI(含协议、端口号及应用程序路径) 
    /// </summary> 
    /// <returns></returns> 
    public static string GetRootURI(HttpRequest Req)
    {
        /*
         *假设发布后的站点为http://www.site.example/Manual,
         *1、GetLeftPart(UriPartial.Authority);
         *获取结果：http://www.site.example
         *2、Req.ApplicationPath
         *获取结果:/Manual 
         */
        string sRootURI = "";
        // A null request yields an empty string.
        if (Req != null)
        {
            string sAuth = Req.Url.GetLeftPart(UriPartial.Authority);
            if (Req.ApplicationPath == null || Req.ApplicationPath == "/")
            {
                //发布在服务器根目录下
                sRootURI = sAuth;
            }
            else
            {
                //发布在服务器子目录下
                sRootURI = sAuth + Req.ApplicationPath;
            }
        }
        return sRootURI;
    }


    #region  获取网站根目录的物理路径

    /// <summary> 
    /// 获取网站根目录的物理路径 
    /// </summary> 
    /// <returns></returns> 
    public static string GetRootPath()
    {
        string sRootPath = "";
        HttpContext Context = System.Web.HttpContext.Current; //当前环境上下文
        // Inside a request, MapPath("~") gives the application root folder; outside one, the
        // AppDomain base directory is used.
        if (Context != null)
        {

            //Web环境下
            sRootPath = Context.Server.MapPath("~"); //根目录物理路径
        }
        else
        {
            //非Web环境下
            sRootPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // Only the non-web branch strips one trailing backslash, so C:\site\ becomes C:\site;
            // the MapPath result is returned as it is.
            if (Regex.Match(sRootPath, @"\\$", RegexOptions.Compiled).Success)
            {
                sRootPath = sRootPath.Substring(0, sRootPath.Length - 1);
            }
        }
        return sRootPath;
    }


    #endregion


}
