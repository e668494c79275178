<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_sendsms_submit" %>
