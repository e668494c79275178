<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_user_load" %>
