<%@ Page Language="C#" AutoEventWireup="true" Inherits="go_salary_clear" %>
