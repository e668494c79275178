<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_setup_createdb" %>
