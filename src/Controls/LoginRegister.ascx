<%@ Control Language="C#" Inherits="ASP.controls_loginregister_ascx" ClassName="LoginRegisterControl" %>
<asp:HiddenField ID="HiddenShowModalDialogBool" runat="server" />
<fieldset>
    <legend>Log in</legend>
    Email <asp:TextBox ID="LoginEmail" runat="server" />
    Password <asp:TextBox ID="LoginPassword" runat="server" TextMode="Password" />
    <asp:Button ID="ButtonLogin" runat="server" Text="Log in" OnClick="ButtonLogin_Click" />
    <asp:Label ID="LabelLoginMsg" runat="server" CssClass="error" />
</fieldset>
<fieldset>
    <legend>New here? Register</legend>
    First name <asp:TextBox ID="RegisterFirstName" runat="server" />
    Last name <asp:TextBox ID="RegisterLastName" runat="server" />
    Email <asp:TextBox ID="RegisterEmail" runat="server" />
    Phone <asp:TextBox ID="RegisterPhone" runat="server" />
    Password <asp:TextBox ID="RegisterPassword" runat="server" TextMode="Password" />
    <asp:Button ID="ButtonRegister" runat="server" Text="Register" OnClick="ButtonRegister_Click" />
</fieldset>
