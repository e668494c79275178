<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_user_index" %>
<%@ Register TagPrefix="gzcc" TagName="top" Src="top.ascx" %>
<%@ Register TagPrefix="gzcc" TagName="bottom" Src="bottom.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>工资查查</title></head>
<body>
<gzcc:top runat="server" MyValue="UserManage" />
<div id="userlist"></div>
<gzcc:bottom runat="server" />
</body>
</html>
