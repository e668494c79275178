<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_issue" %>
<%@ Register TagPrefix="gzcc" TagName="top" Src="top.ascx" %>
<%@ Register TagPrefix="gzcc" TagName="bottom" Src="bottom.ascx" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>工资查查</title></head>
<body>
<gzcc:top runat="server" MyValue="Issue" />
<div id="issue"></div>
<gzcc:bottom runat="server" />
</body>
</html>
