<%@ Control Language="C#" AutoEventWireup="true" Inherits="go_bottom" %>
<div class="footer" id="aboutinfo" runat="server"></div>
