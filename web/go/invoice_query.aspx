<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_invoice_query" %>
