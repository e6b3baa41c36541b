<%@ Page Language="C#" Inherits="MyPetAppointments.ProfessionalsPage" %>
<%@ Register Src="~/Controls/ProfessionalItemRow_new.ascx" TagPrefix="uc" TagName="Row" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>MyPetAppointments</title>
    <script src="Scripts/booking.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Repeater ID="RepeaterProfessionals" runat="server" OnItemCreated="RepeaterProfessionals_ItemCreated">
            <ItemTemplate><uc:Row ID="Row" runat="server" /></ItemTemplate>
        </asp:Repeater>
    </form>
</body>
</html>
