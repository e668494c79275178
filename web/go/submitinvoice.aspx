<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_submitinvoice" %>
