/*
 * Code-behind for a user control that shows one professional as a search result row: name,
 * address, image, map marker, a week of bookable times and a booking dialog. DataBind takes the
 * ResultItem from the naming container and hands it to BuildPage, which loads the calendar, keeps
 * the item's own times and binds RepeaterDays. RepeaterDays_ItemDataBound then filters each day's
 * times using StartTime, EndTime and StartDate. Filter settings live in ViewState, while
 * Session["petlog"] holds the logged-on user id and decides which panels and pet-name inputs
 * appear. LinkConfirm_Click books the slot through PetService and then sends confirmation mails.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Net.Mail;
using System.IO;


    public partial class Controls_ProfessionalItemRow_new : System.Web.UI.UserControl
    {
		
		/// <summary>
		/// Returns an empty string when nobody is logged on, otherwise the session user id as text;
		/// LoginRegister_LoggedOn passes it to the client script.
		/// </summary>
		public string Userid
        {
            get {

                if (Session["petlog"]== null)
                {
                    return "";

                }
                return Session["petlog"].ToString();
            }
        }

        public DateTime StartTime
        {
            get
            {

                // Only TimeOfDay of this value is compared in RepeaterDays_ItemDataBound, so the
                // unset default acts as the start of the day.
                if (ViewState["startTime"] == null) return DateTime.Parse("00:00 AM");
                return (DateTime)ViewState["startTime"];
            }
            set
            {
                ViewState["startTime"] = value;
            }
        }
        public DateTime EndTime
        {
            get
            {
                // Like StartTime, only its TimeOfDay is used, as the latest allowed finish of a
                // slot.
                if (ViewState["endTime"] == null) return DateTime.Parse("23:59 PM");
                return (DateTime)ViewState["endTime"];
            }
            set
            {
                ViewState["endTime"] = value;
            }
        }
        public DateTime StartDate
        {
            get
            {
                // ToShortDateString drops the time, so the default is today at midnight. BuildPage
                // uses it as the calendar start, and slots must start strictly after it.
                if (ViewState["startDate"] == null) return DateTime.Parse(DateTime.Now.ToShortDateString());
                else
                    return (DateTime)ViewState["startDate"];
            }
            set
            {
                ViewState["startDate"] = value;
            }
        }
        /// <summary>
        /// Visit reason sent as the single reason of a booking; 0 when unset.
        /// </summary>
        public int ReasonID
        {
            get
            {
                if (ViewState["ReasonID"] == null) return 0;
                return (int)ViewState["ReasonID"];
            }
            set
            {
                ViewState["ReasonID"] = value;
            }
        }
        /// <summary>
        /// Offset from the letter A for the marker image name: 0 gives A, 2 gives C.
        /// </summary>
        public int MarkerIndex
        {
            get
            {
                if (ViewState["MarkerIndex"] == null) return 0;
                return (int)ViewState["MarkerIndex"];
            }
            set
            {
                ViewState["MarkerIndex"] = value;
            }
        }
        /// <summary>
        /// When true, Page_Load hides the marker, the second image and the info block.
        /// </summary>
        public bool SmallHeaders
        {
            get
            {
                if (ViewState["SmallHeaders"] == null) return false;
                return (bool)ViewState["SmallHeaders"];
            }
            set
            {
                ViewState["SmallHeaders"] = value;
            }
        }
        /// <summary>
        /// First throws when no VisitReason has the current ReasonID, including the default 0 if no
        /// such row exists.
        /// </summary>
        public string ReasonName
        {
            get
            {
                using (PetDataContext dc = new PetDataContext())
                    return dc.VisitReasons.First(vr => vr.id == ReasonID).name;
            }
        }
        /// <summary>
        /// Weekdays left out of the seven shown days. When unset it returns an empty array, so
        /// BuildPage can use Length and Contains without a null check.
        /// </summary>
        public DayOfWeek[] SkipDays
        {
            get
            {
                return (DayOfWeek[])ViewState["SkipDays"] ?? new DayOfWeek[0];
            }
            set
            {
                ViewState["SkipDays"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The close link's client click posts back with the argument RefreshCalendar.
            LinkClose.OnClientClick = "javascript:__doPostBack('','RefreshCalendar');";
            PanelLoginRegister.Visible = Session["petlog"] == null;
            PanelLoggedOn.Visible = Session["petlog"] != null;
            if (SmallHeaders)
            {
                ImageMarker.Visible = false;
                professionalImage2.Visible = false;
                professionalInfo.Visible = false;
                this.professionalMarker.Style.Add("display", "none");
            }
            else
            {
                ImageMarker.Visible = true;
                // The second image is shown only once its Src differs from the bare image page
                // path, which BuildPage replaces with one that carries the professional id.
                if (professionalImage2.Src != "~/ProfessionalImage.aspx")
                {
                    professionalImage2.Visible = true;
                }

                professionalInfo.Visible = true;
            }
            // Lists are filled only while empty, so on postbacks the items and selections restored
            // from ViewState are kept.
            if (petTypeDropDown.Items.Count <= 0)
            {
                PetDataContext dataContext = new PetDataContext();

                petTypeDropDown.DataSource = dataContext.PetTypes;
                petTypeDropDown.DataBind();
                breedDropDown.DataSource = dataContext.Breeds;
                breedDropDown.DataBind();
            }
            loadpetnames();
        }
        /// <summary>
        /// Logged-off users type a pet name, while logged-on users pick one of their saved pets. A
        /// user with no pets falls back to the text box. The list is bound only while empty, so a
        /// selection survives postbacks.
        /// </summary>
        private void loadpetnames()
        {
            petNameTxtBox.Visible = Session["petlog"] == null;
            ddlpetnames.Visible = Session["petlog"] != null;
            if (Session["petlog"] != null)
            {
                if (ddlpetnames.Items.Count <= 0)
                {
                    PetDataContext dataContext = new PetDataContext();

                    if (dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).Count() > 0)
                    {
                        ddlpetnames.DataSource = dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString()));
                        ddlpetnames.DataBind();
                        // Fills the pet fields from the user's first pet as soon as the list is
                        // first bound.
                        loadpetdata_firstrecord();
                    }

                    else
                    {
                        ddlpetnames.Visible = false;
                        petNameTxtBox.Visible = true;
                    }
                }

            }
        }
        /// <summary>
        /// Copies the first pet of the session user into the form and makes the fields read-only so
        /// booking uses stored values.
        /// </summary>
        private void loadpetdata_firstrecord()
        {
            PetDataContext dataContext = new PetDataContext();
            if (dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).Count() > 0)
            {
                Pet pet = dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).First();

                if (pet != null)
                {
                    petNameTxtBox.Text = pet.petname;
                    petNameTxtBox.ReadOnly = true;
                    petWeightTxtBox.Text = pet.weight.ToString();
                    petWeightTxtBox.ReadOnly = true;
                    dobTxtBox.Text = String.Format("{0:d}", pet.dob);
                    dobTxtBox.ReadOnly = true;
                    if (petTypeDropDown.Items.Count > 0)
                    {
                        petTypeDropDown.ClearSelection();
                        // The pet's type, gender and breed must exist among the dropdown items,
                        // since FindByValue returns null when nothing matches and setting Selected
                        // would then throw.
                        petTypeDropDown.Items.FindByValue(pet.pettypeid.ToString()).Selected = true;
                        // Breed choice is disabled whenever the selected pet type text is "Cat".
                        breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat";
                        petGenderDropDown.ClearSelection();
                        petGenderDropDown.Items.FindByValue(pet.gender).Selected = true;
                        breedDropDown.ClearSelection();
                        breedDropDown.Items.FindByValue(pet.breedid.ToString()).Selected = true;
                    }
                }
            }
            dataContext.Dispose();
        }

        /// <summary>
        /// Same filling as loadpetdata_firstrecord, but for the pet chosen in ddlpetnames, fetched
        /// through userprofileservice.getpetbyid. A null result leaves the form unchanged.
        /// </summary>
        private void loadpetdata()
        {
            userprofileservice userProfileClient = new userprofileservice();
            Pet mypet = userProfileClient.getpetbyid(ddlpetnames.SelectedValue);

            if (mypet != null)
            {
                petNameTxtBox.Text = mypet.petname;
                petNameTxtBox.ReadOnly = true;
                petWeightTxtBox.Text = mypet.weight.ToString();
                petWeightTxtBox.ReadOnly = true;
                dobTxtBox.Text = String.Format("{0:d}", mypet.dob);
                dobTxtBox.ReadOnly = true;
                if (petTypeDropDown.Items.Count > 0)
                {
                    petTypeDropDown.ClearSelection();
                    petTypeDropDown.Items.FindByValue(mypet.pettypeid.ToString()).Selected = true;
                    breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat";
                    petGenderDropDown.ClearSelection();
                    petGenderDropDown.Items.FindByValue(mypet.gender).Selected = true;
                    breedDropDown.ClearSelection();
                    breedDropDown.Items.FindByValue(mypet.breedid.ToString()).Selected = true;
                }

            }



        }

        /// <summary>
        /// Reapplies panel visibility after event handlers have run, so the final render matches
        /// the session login state.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            PanelLoginRegister.Visible = Session["petlog"]== null;
            PanelLoggedOn.Visible = Session["petlog"] != null;
            base.OnPreRender(e);
        }

        public override void DataBind()
        {
            // Reads DataItem from the naming container, such as the repeater item holding this
            // control, before the base binding runs. BuildPage runs afterwards so its values are
            // set last.
            ResultItem item = (ResultItem)DataBinder.Eval(NamingContainer, "DataItem");
            base.DataBind();
            BuildPage(item);
        }

        protected void BuildPage(ResultItem item)
        {
            using (PetDataContext dataContext = new PetDataContext())
            {
                DateTime start = StartDate;
                // The window is widened for skipped days so that seven days remain after they are
                // dropped. For example, 2 skipped days give 7 + 2 × 3 = 13 days after start.
                DateTime finish = start.AddDays(7 + SkipDays.Length * (SkipDays.Length + 1));
                ProfessionalDay[] calendar = new PetService().GetProfessionalCalendarAvailable(item.id, start, finish);
                // select the next 7 days that are not skipped
                var filteredCalendar = from d in calendar where !SkipDays.Contains(d.date.DayOfWeek) select d;

                // Take is deferred, but calendar is an array, so the AvailableTimes set in the
                // loop below stay on the same objects when Any and the repeater enumerate result
                // again.
                var result = filteredCalendar.Take(7);

                foreach (var resultProfDay in result)
                {
                    // Each shown day takes the times of the same date in item.calendar, or null
                    // when the item has no calendar or no such date.
                    if (item.calendar != null)
                    {
                        ProfessionalDay itemCalDay = item.calendar.FirstOrDefault(c => c.date == resultProfDay.date);
                        if (itemCalDay != null)
                            resultProfDay.AvailableTimes = itemCalDay.AvailableTimes;
                        else
                            resultProfDay.AvailableTimes = null;
                    }
                    else
                        resultProfDay.AvailableTimes = null;
                }



                // The repeater is shown only when at least one of the seven days has a non-empty
                // times array; otherwise the empty cell is shown instead.
                if (result != null && result.Any(pd => pd.AvailableTimes != null && pd.AvailableTimes.Length > 0))
                {
                    TDEmpty.Visible = false;
                    RepeaterDays.DataSource = result;
                    RepeaterDays.DataBind();
                }
                else
                {
                    //No available times -- update layout
                    TDEmpty.Visible = true;
                    RepeaterDays.Visible = false;
                }



                // For example, a practice name with owner first and last names becomes "Name
                // (First Last)".
                LiteralName.Text = item.name + " (" + item.firstname + " " + item.lastname + ")";
                professionalDescription.Text = item.address1 + "<br/>" + item.address2;
                // Both image URLs point at the image page with the professional id. When the item
                // has no image, both image controls are hidden instead.
                if (item.image != null)
                {
                    professionalImage.Src = "~/ProfessionalImage.aspx?professionalid=" + item.id;
                    professionalImage2.Src = "~/ProfessionalImage.aspx?ProfessionalID=" + item.id;
                }
                else
                {
                    professionalImage.Visible = false;
                    professionalImage2.Visible = false;
                }
                // The marker letter comes from the character code of 'A' plus MarkerIndex: index 1
                // gives code 66, so the name ends in "B.png".
                ImageMarker.Src = "http://maps.google.com/mapfiles/marker" + char.ConvertFromUtf32('A' + this.MarkerIndex) + ".png";
            }
        }

        /// <summary>
        /// Binds each day's nested hour repeater to the slots whose start time of day is at or
        /// after StartTime, whose finish time of day is at or before EndTime, and whose start is
        /// after StartDate. With 9:00 and 17:00, a 9:00 to 10:00 slot is kept and an 8:30 to 9:30
        /// slot is dropped. Days with null times are left unbound.
        /// </summary>
        protected void RepeaterDays_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            Repeater RepeaterHours = (Repeater)e.Item.FindControl("RepeaterHours");
            AvailableTimeInfo[] times = ((ProfessionalDay)e.Item.DataItem).AvailableTimes;

            if (times != null)
            {
                var filteredTimes = from r in times
                                    where
                                        r.start.TimeOfDay >= StartTime.TimeOfDay &&
                                        r.finish.TimeOfDay <= EndTime.TimeOfDay &&
                                        r.start > StartDate
                                    select r;

                RepeaterHours.DataSource = filteredTimes;
                RepeaterHours.DataBind();
            }
        }

        protected void LinkConfirm_Click(object sender, EventArgs e)
        {
            try
            {
                // HiddenAppId holds the id of the chosen available time. Any exception in this
                // method, including a failed parse or a missing session user, ends in
                // Sendemailwithexception.
                int appid = int.Parse(HiddenAppId.Value);
                int resid = ReasonID;

                LiteralDetails.InnerText = HiddenTextDetails.Value;
                using (PetDataContext dataContext = new PetDataContext())
                {
                    int userid = int.Parse(Session["petlog"].ToString());
                    Account useracnt = dataContext.Accounts.First(a => a.id == userid);
                    string pettypecat = petTypeDropDown.SelectedItem.Text;
                    string specialInstructions = "";
                    if (specialInstructionsTxtBox.Text.Trim() != "")
                        specialInstructions = specialInstructionsTxtBox.Text.Trim();

                    // Uses the chosen saved pet's text when the dropdown is visible, otherwise the
                    // typed name.
                    string petname = ddlpetnames.Visible ? ddlpetnames.SelectedItem.Text : petNameTxtBox.Text.Trim();

                    // Books the slot with one reason id, the current time as booking time and the
                    // new-client flag from rdb_newclient.
                    BookingResult bookingResult = new PetService().BookAppointments_new(appid, userid, new int[] { resid },
                       pettypecat, specialInstructions, petname, petWeightTxtBox.Text.Trim(), petGenderDropDown.SelectedItem.Text, breedDropDown.SelectedItem.Text,
                       temperamentTxtBox.Text.Trim(), DateTime.Now, rdb_newclient.Checked);

                    // On success the dialog switches to a confirmation view: the form parts are
                    // hidden and the close link is shown.
                    if (bookingResult.success)
                    {

                        LabelBookingTitle.InnerText = "Confirmation";
                        LiteralDetails.InnerText = "Your appointment for " + HiddenTextDetails.Value + " has been made. You will receive a confirmation email shortly.";
                        visited_before.Visible =  LinkConfirm.Visible = false;
                        petTypePanel.Visible = false;
                        petSpecialInstructionsPanel.Visible = false;
                        LinkClose.Visible = true;

                        string mailBody;

                        SmtpClient client = new SmtpClient();
                        MailAddress from = new MailAddress("info@clinicbooking.example", "ClinicBooking");
                        try
                        {
                            // Loads the booked time to reach the professional and the practice
                            // account named in the mails.
                            AvailableTime a = dataContext.AvailableTimes.Where(avt => avt.id == appid).First();

                            // The template is read from the emails folder under the application
                            // root, and its placeholders are replaced one by one.
                            mailBody = File.ReadAllText(Path.Combine(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, "emails", "confirm_template.html"));
                            mailBody = mailBody.Replace("{details}", HiddenTextDetails.Value);
                            mailBody = mailBody.Replace("{professional}", a.Professional.firstname + " " + a.Professional.lastname);
                            mailBody = mailBody.Replace("{practice}", a.Professional.Account.name);
                            mailBody = mailBody.Replace("{firstname}", useracnt.firstname);
                            mailBody = mailBody.Replace("{isnewcustomer}", useracnt.firstname + " " + useracnt.lastname + (rdb_newclient.Checked ? " is a new customer." : " is an existing customer."));
                            MailAddress toIndividual = new MailAddress(useracnt.email);
                            MailMessage messageIndividual = new MailMessage(from, toIndividual);
                            messageIndividual.Subject = "Your appointment at clinicbooking.example";
                            messageIndividual.IsBodyHtml = true;
                            messageIndividual.Body = mailBody;
                            // The customer mail is sent only when notifyemail is true; null or
                            // false skip it. A send failure is ignored so the other mails still go
                            // out.
                            try
                            {
                                if (useracnt.notifyemail != null)
                                {
                                    if (useracnt.notifyemail == true)
                                    {
                                        client.Send(messageIndividual);
                                    }
                                }
                            }
                            catch { }

                            // Builds the owner mail from a second template. Only the special
                            // instructions are HTML-encoded, with their line breaks turned into
                            // <br/>.
                            mailBody = File.ReadAllText(Path.Combine(System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath, "emails", "appointment_template.html"));
                            string details = "<p>" + useracnt.firstname + " " + useracnt.lastname + " made an appointment for " + HiddenTextDetails.Value + "</p>";
                            details += "<p>Email: " + useracnt.email + "<br/>Phone: " + useracnt.phone + "</p>";
                            // pettypecat is the selected item's text, so this line is added unless
                            // that text is empty.
                            if (pettypecat != "")
                            {
                                details += "<p>Pet type: " + pettypecat + "</p>";
                            }
                            if (specialInstructions.Trim() != "")
                            {
                                details += "<p>Special instructions: <br/>"
                                    + HttpUtility.HtmlEncode(specialInstructions).Replace("\n", "<br/>") + ".</p>";
                            }
                            mailBody = mailBody.Replace("{details}", details);
                            MailAddress toOwner = new MailAddress(a.Professional.Account.email);

                            MailMessage messageOwner = new MailMessage(from, toOwner);
                            messageOwner.Subject = "New appointment at clinicbooking.example";
                            messageOwner.IsBodyHtml = true;
                            messageOwner.Body = mailBody;
                            // The owner is mailed only when the professional's notifyemail is
                            // true.
                            try
                            {
                                if (a.Professional.notifyemail != null)
                                {
                                    if (a.Professional.notifyemail == true)
                                    {
                                        client.Send(messageOwner);
                                    }
                                }
                            }
                            catch { }

                            // The backup mail goes to an address from appSettings with two BCC
                            // copies, regardless of any notification flags. If building any mail
                            // fails, for example a missing template, the outer catch swallows it
                            // and the booking stays confirmed.
                            MailAddress backup = new MailAddress(ConfigurationManager.AppSettings["BackupMailAddress"], ConfigurationManager.AppSettings["BackupMailAddressName"]);
                            MailMessage messageBackup = new MailMessage(from, backup);
                            messageBackup.Bcc.Add(new MailAddress("support@clinicbooking.example", "ClinicBooking"));
                            messageBackup.Bcc.Add(new MailAddress("admin@clinicbooking.example", "Admin"));
                            messageBackup.Subject = "New appointment at clinicbooking.example";
                            messageBackup.IsBodyHtml = true;
                            messageBackup.Body = mailBody;
                            try { client.Send(messageBackup); }
                            catch { }
                        }
                        catch (Exception) { }
                    }
                    else
                        LabelBookMsg.Text = bookingResult.errormsg;
                }
                // Refreshes the booking update panel after either outcome, so the partial postback
                // shows the new state.
                UpdatePanelBooking.Update();
            }
            catch (Exception ex)
            {
                userprofileservice.Sendemailwithexception(ex);
            }
        }
        /// <summary>
        /// Turns minutes into text. Above 30 it adds whole hours by integer division, and a
        /// remainder of exactly 30 adds "30 min". For example, 90 gives "1 hr 30 min", 60 gives "1
        /// hr" and 30 gives "30 min".
        /// </summary>
        protected string GetDuration(int m)
        {
            string duration = "";
            if (m > 30)
            {
                duration += m / 60 + " hr";
            }
            if (m % 60 == 30)
            {
                if (duration != "")
                {
                    duration += " ";
                }
                duration += "30 min";
            }
            return duration;
        }

        /// <summary>
        /// After a login inside the dialog, this shows the booking panel and looks up the chosen
        /// slot's start. It then registers a startup script that calls BookTime with the dialog's
        /// client ids, the slot id, the formatted time and the user id, which reopens the booking
        /// dialog.
        /// </summary>
        protected void LoginRegister_LoggedOn(object sender, EventArgs e)
        {
            PanelLoggedOn.Visible = true;
            PanelLoginRegister.Visible = false;
            LiteralDetails.InnerText = HiddenTextDetails.Value;
            int appid = int.Parse(HiddenAppId.Value);
            // The time is formatted as 12-hour time with AM or PM, then weekday, month name, day
            // and year.
            DateTime time;
            using (PetDataContext dataContext = new PetDataContext())
            {
                time = dataContext.AvailableTimes.First(a => a.id == appid).start;
            }
            ScriptManager.RegisterStartupScript(PanelLoggedOn, typeof(Controls_ProfessionalItemRow_new), "Popup", "BookTime(\"" + dialogBook.ClientID + "\",\"" + HiddenAppId.ClientID + "\",\"" + LiteralDetails.ClientID + "\",\"" + HiddenTextDetails.ClientID + "\"," + appid + ",\"" + time.ToString("hh:mmtt, dddd, MMMM dd, yyyy") + "\",\"" + this.Userid + "\");", true);
        }

        /// <summary>
        /// Refills the form from the newly chosen pet and hides the close link.
        /// </summary>
        protected void ddlpet_names_selectindexchanged(object sender, EventArgs e)
        {
            loadpetdata();
            LinkClose.Visible = false;
        }

        /// <summary>
        /// Keeps the breed list disabled whenever the chosen pet type text is "Cat".
        /// </summary>
        protected void petTypeDropDown_OnSelectedIndexChanged(Object sender, EventArgs e)
        {
            breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat";
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // Writes a fixed text straight into the response.
            Response.Write("click works");
        }

        /// <summary>
        /// Reloads Professional.aspx with the current id, catid and resid. All three keys must be
        /// present in the query string, since ToString on a missing value throws.
        /// </summary>
        protected void LinkClose_Click(object sender, ImageClickEventArgs e)
        {
            Response.Redirect("~/Professional.aspx?id=" + Request.QueryString["id"].ToString() + "&catid=" + Request.QueryString["catid"].ToString() + "&resid=" + Request.QueryString["resid"].ToString());
        }
    }
