<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_salaryconfirm_load" %>
