<%@ Control Language="C#" AutoEventWireup="true" Inherits="go_user" %>
