<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_update_down" %>
