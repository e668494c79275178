/*
 * Header user control that sets the page title and builds the navigation menu. The hosting page
 * sets MyValue, and Page_Load maps it to a title through getPageTitle. Page_Load then builds the
 * menu HTML from the login check. The menu depends on login state and on the account type, which
 * is looked up fresh rather than taken from the login JSON.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LitJson;

public partial class go_top : System.Web.UI.UserControl
{
    public string js = "";
    /// <summary>
    /// Filled by Page_Load with the menu HTML from buildMenu.
    /// </summary>
    public string mymenu = "";
    public string pagetitle = "";
    /// <summary>
    /// Extra body attributes, set only by getPageTitle for the Help key.
    /// </summary>
    public string bodyparam = "";
    private string _MyValue = "";





    /// <summary>
    /// Key set by the hosting page that selects the title. An unknown or empty key keeps the
    /// default title.
    /// </summary>
    public string MyValue
    {
        get { return _MyValue; }
        set { _MyValue = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {


        // getPageTitle runs first because it also sets bodyparam as a side effect.
        pagetitle = getPageTitle(MyValue);
        userclass cls = new userclass();


        mymenu = buildMenu(userclass.checkUserLogin_json());
    }


    protected string getPageTitle(string v)
    {
        string tmpt = "工资查查";
        switch (v)
        {
            case "Home":
                tmpt = "工资查查";
                break;
            case "UserManage":
                tmpt = "用户管理";
                break;
            case "System":
                tmpt = "系统管理";
                break;
            case "Help":
                tmpt = "帮助";
                // Help pages add scrollspy attributes targeting #myScrollspy, plus a white
                // background.
                bodyparam = "  data-spy='scroll' data-target='#myScrollspy' data-offset='100' style='background:#fff'";
                break;
            case "User_MyAccount":
                tmpt = "我的帐户";
                break;
            case "Issue":
                tmpt = "工资管理";
                break;
                              

            default:
                break;
        }
        return tmpt;
    }
    protected string buildMenu(JsonData jd)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();


        // Guests get only the login and register buttons, identified by bttype for client script.
        if (jd["login"].ToString() != "yes")
        {
            sb.Append("<li><a href='#' bttype='toLoginBt'  class='fa fa-user'> 登录</a></li>");
            sb.Append("<li><a href='#' bttype='toRegBt' class='fa fa-check'> 注册</a></li>");
        }
        else
        {
            string cookieValue = tools.readCookies("gzccui");
            my3des my3des = new my3des();
            string strPlainText = my3des.DecryptString(cookieValue);
            // Element 1 of the decrypted cookie is shown in brackets after the nickname.
            string[] tmpArr = strPlainText.Split('\n');


            // Types "1", "2" and "3" share the account dropdown. "2" also gets the salary issue
            // link, and "3" additionally gets user and system management. Any other value yields
            // an empty menu.
            switch (userclass.getUserInfo(jd["un"].ToString(), "accounttype"))
            {
                case "1":
                    sb.Append("<li class='dropdown'>");
                    // An empty nickname shows the raw un value without HTML encoding. Otherwise
                    // the encoded nickname is followed by the cookie field.
                    sb.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-haspopup=\"true\" aria-expanded=\"false\" title='我的帐户'><div style='background-image:url(img/ico/" + Server.HtmlEncode(userclass.getUserInfo(jd["un"].ToString(), "ico")) + ");' class='smallico' id='smallico'></div> <span id='mynickname'>" + (userclass.getUserInfo(jd["un"].ToString(), "nickname") == "" ? jd["un"] : (Server.HtmlEncode(userclass.getUserInfo(jd["un"].ToString(), "nickname")) + "[" + tmpArr[1] + "]")) + "</span> <span class=\"caret\"></span></a>");
                    sb.Append("<ul class='dropdown-menu'>");
                    sb.Append("<li><a class='fa fa-home' href='default.aspx'> 主页</a></li>");
                    sb.Append("<li><a class='fa fa-key' href='javascript:void(0)' bttype='modifypwdbt'> 修改密码</a></li>");
                    sb.Append("<li><a href='javascript:void(0)'  class='fa fa-cog' bttype='accountsetbt'> 设置</a></li>");
                    sb.Append("<li><a href='help.aspx'  class='fa fa-question'> 帮助</a></li>");
                    sb.Append("<hr />");
                    sb.Append("<li><a href='javascript:void(0)' class='fa fa-info' bttype='aboutbt'> 关于</a></a></li>");
                    sb.Append("</ul>");
                    sb.Append("<li><a href='logout.aspx'  class='fa fa-power-off'> 退出</a></li>");
                    sb.Append("</li>");
                    break;
                case "2":
                    sb.Append("<li class='dropdown'>");
                    sb.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-haspopup=\"true\" aria-expanded=\"false\" title='我的帐户'><div style='background-image:url(img/ico/" + Server.HtmlEncode(userclass.getUserInfo(jd["un"].ToString(), "ico")) + ");' class='smallico' id='smallico'></div> <span id='mynickname'>" + (userclass.getUserInfo(jd["un"].ToString(), "nickname") == "" ? jd["un"] : (Server.HtmlEncode(userclass.getUserInfo(jd["un"].ToString(), "nickname")) + "[" + tmpArr[1] + "]")) + "</span> <span class=\"caret\"></span></a>");
                    sb.Append("<ul class='dropdown-menu'>");
                    sb.Append("<li><a class='fa fa-home' href='default.aspx'> 主页</a></li>");
                    sb.Append("<li><a class='fa fa-key' href='javascript:void(0)' bttype='modifypwdbt'> 修改密码</a></li>");
                    sb.Append("<li><a href='javascript:void(0)'  class='fa fa-cog' bttype='accountsetbt'> 设置</a></li>");
                    sb.Append("<li><a href='help.aspx'  class='fa fa-question'> 帮助</a></li>");
                    sb.Append("<hr />");
                    sb.Append("<li><a href='javascript:void(0)' class='fa fa-info' bttype='aboutbt'> 关于</a></a></li>");
                    sb.Append("</ul>");
                    sb.Append("<li><a href='issue.aspx'  class='fa fa-cny'> 发布工资</a></li>");
                    sb.Append("<li><a href='logout.aspx'  class='fa fa-power-off'> 退出</a></li>");
                    sb.Append("</li>");
                    break;
                case "3":
                    sb.Append("<li class='dropdown'>");
                    sb.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\" role=\"button\" aria-haspopup=\"true\" aria-expanded=\"false\" title='我的帐户'><div style='background-image:url(img/ico/" + Server.HtmlEncode(userclass.getUserInfo(jd["un"].ToString(), "ico")) + ");' class='smallico' id='smallico'></div> <span id='mynickname'>" + (userclass.getUserInfo(jd["un"].ToString(), "nickname") == "" ? jd["un"] : (Server.HtmlEncode(userclass.getUserInfo(jd["un"].ToString(), "nickname")) + "[" + tmpArr[1] + "]")) + "</span> <span class=\"caret\"></span></a>");
                    sb.Append("<ul class='dropdown-menu'>");
                    sb.Append("<li><a class='fa fa-home' href='default.aspx'> 主页</a></li>");
                    sb.Append("<li><a class='fa fa-key' href='javascript:void(0)' bttype='modifypwdbt'> 修改密码</a></li>");
                    sb.Append("<li><a href='javascript:void(0)'  class='fa fa-cog' bttype='accountsetbt'> 设置</a></li>");
                    sb.Append("<li><a href='user_index.aspx'  class='fa fa-user'> 用户管理</a></li>");
                    sb.Append("<li><a href='system_index.aspx'  class='fa fa-desktop'> 系统管理</a></li>");
                    sb.Append("<li><a href='help.aspx'  class='fa fa-question'> 帮助</a></li>");
                    sb.Append("<hr />");
                    sb.Append("<li><a href='javascript:void(0)' class='fa fa-info' bttype='aboutbt'> 关于</a></a></li>");
                    sb.Append("</ul>");
                    sb.Append("<li><a href='issue.aspx'  class='fa fa-cny'> 发布工资</a></li>");
                    sb.Append("<li><a href='logout.aspx'  class='fa fa-power-off'> 退出</a></li>");
                    sb.Append("</li>");
                    break;
                default:
                    break;
            }

        }
        return sb.ToString();
    }
}
