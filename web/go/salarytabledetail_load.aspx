<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_salarytabledetail_load" %>
