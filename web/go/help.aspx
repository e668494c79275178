<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_help" %>
<%@ Register TagPrefix="gzcc" TagName="top" Src="top.ascx" %>
<%@ Register TagPrefix="gzcc" TagName="bottom" Src="bottom.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>工资查查</title></head>
<body>
<gzcc:top runat="server" MyValue="Help" />
<div id="help">工资查查帮助：管理员发布工资表，员工以手机号登录查看、确认自己的工资条。</div>
<gzcc:bottom runat="server" />
</body>
</html>
