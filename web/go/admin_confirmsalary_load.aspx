<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_admin_confirmsalary_load" %>
