<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>工资查查</title></head>
<body>
<% if (Request.QueryString["m"] == "typeerr") { %><div id="msg">只能上传 .xls 或 .xlsx 格式的工资表文件。</div><% } %>
<form action="doupload.aspx" method="post" enctype="multipart/form-data">
<input type="file" name="file" accept=".xls,.xlsx" /> <input type="submit" value="上传" />
</form>
</body>
</html>
