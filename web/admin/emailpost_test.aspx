<%@ Page Language="C#" AutoEventWireup="true" Inherits="admin_emailpost_test" %>
