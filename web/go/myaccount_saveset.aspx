<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_myaccount_saveset" %>
