<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_salarydetail_input" %>
