<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_salarydata_submitmodify" %>
