<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_userreg_submit" %>
