<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_salarytable_del" %>
