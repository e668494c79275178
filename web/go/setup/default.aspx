<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_setup_Default" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>工资查查安装向导</title></head>
<body>
<div id="setup"></div>
<script><%=js %></script>
</body>
</html>
