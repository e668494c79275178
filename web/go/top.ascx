<%@ Control Language="C#" AutoEventWireup="true" Inherits="go_top" %>
<div class="navbar"<%=bodyparam %>>
  <span class="navbar-brand"><%=pagetitle %></span>
  <ul class="nav navbar-nav navbar-right"><%=mymenu %></ul>
</div>
