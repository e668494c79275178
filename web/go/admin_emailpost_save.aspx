<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_admin_emailpost_save" %>
