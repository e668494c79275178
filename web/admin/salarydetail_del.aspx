<%@ Page Language="C#" AutoEventWireup="true" Inherits="admin_salarydetail_del" %>
