<%@ Page Language="C#" Inherits="Dashboard.Page" %>
