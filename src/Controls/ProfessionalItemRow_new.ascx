<%@ Control Language="C#" CodeFile="ProfessionalItemRow_new.ascx.cs" Inherits="Controls_ProfessionalItemRow_new" %>
<%@ Register Src="LoginRegister.ascx" TagPrefix="uc" TagName="LoginRegister" %>
<div class="professional">
    <div id="professionalMarker" runat="server" class="marker"><img id="ImageMarker" runat="server" alt="marker" /></div>
    <img id="professionalImage" runat="server" src="~/ProfessionalImage.aspx" alt="photo" width="48" />
    <h2><asp:Literal ID="LiteralName" runat="server" /></h2>
    <asp:Label ID="professionalDescription" runat="server" />
    <div id="professionalInfo" runat="server" class="info">
        <img id="professionalImage2" runat="server" src="~/ProfessionalImage.aspx" alt="photo" width="160" />
    </div>
    <div class="week">
        <asp:Repeater ID="RepeaterDays" runat="server" OnItemDataBound="RepeaterDays_ItemDataBound">
            <ItemTemplate>
                <div class="day">
                    <h4><%# Eval("date", "{0:dddd, MMM d}") %></h4>
                    <asp:Repeater ID="RepeaterHours" runat="server">
                        <ItemTemplate>
                            <a class="time" href="javascript:void(0)" onclick='<%# "BookTime(\"" + dialogBook.ClientID + "\",\"" + HiddenAppId.ClientID + "\",\"" + LiteralDetails.ClientID + "\",\"" + HiddenTextDetails.ClientID + "\"," + Eval("id") + ",\"" + Eval("start", "{0:hh:mmtt, dddd, MMMM dd, yyyy}") + "\",\"" + Userid + "\");" %>'><%# Eval("start", "{0:h:mm tt}") %> (<%# GetDuration((int)((AvailableTimeInfo)Container.DataItem).finish.Subtract(((AvailableTimeInfo)Container.DataItem).start).TotalMinutes) %>)</a>
                        </ItemTemplate>
                    </asp:Repeater>
                </div>
            </ItemTemplate>
        </asp:Repeater>
    </div>
    <div id="TDEmpty" runat="server" class="empty" visible="false">No free times this week.</div>
    <div id="dialogBook" runat="server" class="dialog" style="display:none">
        <asp:HiddenField ID="HiddenAppId" runat="server" />
        <asp:HiddenField ID="HiddenTextDetails" runat="server" />
        <asp:UpdatePanel ID="UpdatePanelBooking" runat="server" UpdateMode="Conditional">
            <Triggers><asp:PostBackTrigger ControlID="LinkClose" /></Triggers>
            <ContentTemplate>
                <h3 id="LabelBookingTitle" runat="server">Book: <%# ReasonName %></h3>
                <p id="LiteralDetails" runat="server"></p>
                <uc:LoginRegister ID="PanelLoginRegister" runat="server" OnLoggedOn="LoginRegister_LoggedOn" />
                <asp:Panel ID="PanelLoggedOn" runat="server">
                    <div id="visited_before" runat="server">Have you been to this practice before?
                        <asp:RadioButton ID="rdb_newclient" runat="server" GroupName="visited" Text="No, I am a new client" Checked="true" />
                        <asp:RadioButton ID="rdb_oldclient" runat="server" GroupName="visited" Text="Yes" />
                    </div>
                    <div id="ctrl_container" runat="server">
                        <div id="petTypePanel" runat="server">
                            Pet <asp:TextBox ID="petNameTxtBox" runat="server" />
                            <asp:DropDownList ID="ddlpetnames" runat="server" DataTextField="petname" DataValueField="id" AutoPostBack="true" OnSelectedIndexChanged="ddlpet_names_selectindexchanged" />
                            Type <asp:DropDownList ID="petTypeDropDown" runat="server" DataTextField="name" DataValueField="id" AutoPostBack="true" OnSelectedIndexChanged="petTypeDropDown_OnSelectedIndexChanged" />
                            Breed <asp:DropDownList ID="breedDropDown" runat="server" DataTextField="name" DataValueField="id" />
                            Gender <asp:DropDownList ID="petGenderDropDown" runat="server"><asp:ListItem Value="M" Text="Male" /><asp:ListItem Value="F" Text="Female" /></asp:DropDownList>
                            Weight <asp:TextBox ID="petWeightTxtBox" runat="server" />
                            Date of birth <asp:TextBox ID="dobTxtBox" runat="server" />
                            Temperament <asp:TextBox ID="temperamentTxtBox" runat="server" />
                        </div>
                        <div id="petSpecialInstructionsPanel" runat="server">
                            Special instructions <asp:TextBox ID="specialInstructionsTxtBox" runat="server" TextMode="MultiLine" />
                        </div>
                    </div>
                    <asp:ImageButton ID="LinkConfirm" runat="server" AlternateText="Confirm" OnClick="LinkConfirm_Click" />
                </asp:Panel>
                <asp:ImageButton ID="LinkClose" runat="server" AlternateText="Close" OnClick="LinkClose_Click" />
                <asp:Label ID="LabelBookMsg" runat="server" CssClass="error" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>
    <asp:Button ID="Button1" runat="server" Text="Test" OnClick="Button1_Click" />
</div>
