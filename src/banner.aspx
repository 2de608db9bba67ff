<%@ Page Language="C#" Inherits="ProjBasePage" %>
<%@ Register TagPrefix="uc" Namespace="ASP" Assembly="BackEnd" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        bannerMenu.sGroup = UserInfo.GetCurrent().login_Group;
    }
</script>
<html>
<body>
    <uc:common_usercontrols_bannermenu_ascx ID="bannerMenu" runat="server" />
</body>
</html>
