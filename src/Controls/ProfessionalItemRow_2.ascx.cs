/*
 * Renders one professional's row, which shows the name, address, photo, map marker letter, average
 * review rating and up to seven days of bookable times, and it books an appointment through a
 * dialog. DataBind takes the ResultItem from the naming container's DataItem and hands it to
 * BuildPage. BuildPage gets calendar days from PetService, drops SkipDays, lays the item's own
 * calendar times over them and binds RepeaterDays. RepeaterDays_ItemDataBound then filters each
 * day's times by StartTime, EndTime and StartDate. Display settings live in ViewState, and
 * Session["petlog"] holds the logged-on user id, which decides which panels and pet inputs show.
 * LinkConfirm_Click books the slot whose id is in HiddenAppId and then sends the notification
 * emails.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Net.Mail;
using MyPetAppointments;

/// <summary>
/// Shows a professional's details and available times, and books appointments.
/// </summary>
public class Controls_ProfessionalItemRow_2 : System.Web.UI.UserControl
{

    #region Controls.

    protected HiddenField HiddenAppId;
    protected HiddenField HiddenTextDetails;
    protected HtmlGenericControl LabelBookingTitle;
    protected HtmlImage professionalImage;
    protected Literal LiteralName;
    protected Label professionalDescription;
    protected RadioButton rdb_newclient;
    protected RadioButton rdb_oldclient;
    protected HtmlGenericControl visited_before;
    protected Repeater RepeaterFields;
    protected HtmlGenericControl LiteralDetails;
    protected ASP.controls_loginregister_ascx PanelLoginRegister;
    protected TextBox petNameTxtBox;
    protected DropDownList ddlpetnames;
    protected TextBox petWeightTxtBox;
    protected DropDownList petTypeDropDown;
    protected DropDownList petGenderDropDown;
    protected DropDownList breedDropDown;
    protected TextBox temperamentTxtBox;
    protected TextBox dobTxtBox;
    protected HtmlGenericControl petTypePanel;
    protected TextBox specialInstructionsTxtBox;
    protected HtmlGenericControl petSpecialInstructionsPanel;
    protected HtmlGenericControl ctrl_container;
    protected UpdatePanel UpdatePanel1;
    protected ImageButton LinkConfirm;
    protected ImageButton LinkClose;
    protected Label LabelBookMsg;
    protected Panel PanelLoggedOn;
    protected UpdatePanel UpdatePanelBooking;
    protected UpdateProgress UpdateProgress1;
    protected HtmlImage Img1;
    protected HtmlGenericControl dialogBook;
    protected HtmlImage ImageMarker;
    protected HtmlImage professionalImage2;
    protected HtmlGenericControl professionalMarker;
    protected ASP.controls_popupofficedescription_ascx popUp;
    protected AjaxControlToolkit.Rating OverallRating;
    protected HtmlGenericControl professionalInfo;
    protected Repeater RepeaterDays;
    protected HtmlGenericControl hoursTable;
    protected HtmlGenericControl TDEmpty;

    #endregion Controls.

    #region Properties.

    /// <summary>
    /// Returns the session user id as text, or an empty string when no one is logged on; it is
    /// passed as the last argument of the BookTime startup script.
    /// </summary>
    public string Userid
    {
        get
        {
            if (Session["petlog"] == null)
                return "";

            return Session["petlog"].ToString();
        }
    }

    /// <summary>
    /// Lower bound for a slot's start time. RepeaterDays_ItemDataBound compares only TimeOfDay, so
    /// the date part of a stored value or of the default does not matter.
    /// </summary>
    public DateTime StartTime
    {
        get
        {
            return (ViewState["startTime"] as DateTime?) ?? DateTime.Parse("00:00 AM");
        }
        set
        {
            ViewState["startTime"] = value;
        }
    }

    /// <summary>
    /// Upper bound for a slot's finish time, compared by TimeOfDay only. With no value in ViewState
    /// it falls back to the parsed end-of-day default.
    /// </summary>
    public DateTime EndTime
    {
        get
        {
            return (ViewState["endTime"] as DateTime?) ?? DateTime.Parse("23:59 PM");
        }
        set
        {
            ViewState["endTime"] = value;
        }
    }

    /// <summary>
    /// First day asked of the calendar service, and also a strict lower bound on slot start. The
    /// default turns today into a short date string and parses it back, which drops the time so it
    /// means today at midnight.
    /// </summary>
    public DateTime StartDate
    {
        get
        {
            return (ViewState["startDate"] as DateTime?) ?? DateTime.Parse(DateTime.Now.ToShortDateString());
        }
        set
        {
            ViewState["startDate"] = value;
        }
    }

    /// <summary>
    /// Visit reason id sent to the booking as a one-element array; 0 when never set.
    /// </summary>
    public int ReasonID
    {
        get
        {
            return (ViewState["ReasonID"] as int?) ?? 0;
        }
        set
        {
            ViewState["ReasonID"] = value;
        }
    }

    /// <summary>
    /// Picks the marker letter in BuildPage: 0 gives "A", 2 gives "C".
    /// </summary>
    public int MarkerIndex
    {
        get
        {
            return (ViewState["MarkerIndex"] as int?) ?? 0;
        }
        set
        {
            ViewState["MarkerIndex"] = value;
        }
    }

    /// <summary>
    /// When true, Page_Load hides the marker, the second photo and the info block.
    /// </summary>
    public bool SmallHeaders
    {
        get
        {
            return (ViewState["SmallHeaders"] as bool?) ?? false;
        }
        set
        {
            ViewState["SmallHeaders"] = value;
        }
    }

    /// <summary>
    /// Queries VisitReasons on every read. First throws InvalidOperationException when no reason
    /// has ReasonID, so this is unusable while ReasonID is still the default 0 and no reason has
    /// that id.
    /// </summary>
    public string ReasonName
    {
        get
        {
            using (PetDataContext dataContext = new PetDataContext())
            {
                return dataContext.VisitReasons.First(vr => vr.id == ReasonID).name;
            }
        }
    }
	
	/// <summary>
	/// Weekdays left out of the calendar. BuildPage also uses the array's length to widen the date
	/// range it fetches.
	/// </summary>
	public DayOfWeek[] SkipDays
	{
		get
		{
			return ViewState["SkipDays"] as DayOfWeek[] ?? new DayOfWeek[] { };
		}
		set
		{
			ViewState["SkipDays"] = value;
		}
	}

    #endregion Properties.

    #region Event Handlers.

    /// <summary>
    /// Runs on every request, before the event handlers. It sets up the close link, panel
    /// visibility and header mode, fills the pet type and breed lists when they are empty, and then
    /// loads the pet names.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The close button posts back with an empty target and the argument 'RefreshCalendar',
        // which the hosting page can use to redraw the calendar.
        LinkClose.OnClientClick = "javascript:__doPostBack('','RefreshCalendar');";

        //this controls the visibility of the login registration panel and the panel that displays the user name and details
        PanelLoginRegister.Visible = Session["petlog"] == null;
        PanelLoggedOn.Visible = Session["petlog"] != null;

        if (SmallHeaders)
        {
            ImageMarker.Visible = false;
            professionalImage2.Visible = false;
            professionalInfo.Visible = false;
            professionalMarker.Style.Add("display", "none");
        }
        else
        {
            ImageMarker.Visible = true;

            // The second photo is shown again only if its Src is no longer the bare image page
            // path, that is, if BuildPage gave it a professional id.
            if (professionalImage2.Src != "~/ProfessionalImage.aspx")
            {
                professionalImage2.Visible = true;
            }

            professionalInfo.Visible = true;
        }



        #region fill the pet type drop down and breeds drop down
        //fill the pet types drop down
        if (petTypeDropDown.Items.Count <= 0)
        {
            // Types and breeds are bound from the same context. Breeds are not filtered by type
            // here; petTypeDropDown_OnSelectedIndexChanged only enables or disables the list.
            PetDataContext dataContext = new PetDataContext();

            petTypeDropDown.DataSource = dataContext.PetTypes;
            petTypeDropDown.DataBind();
            breedDropDown.DataSource = dataContext.Breeds;
            breedDropDown.DataBind();


        }
        #endregion
        // Called after the lists are filled, so loadpetdata_firstrecord can select the stored
        // type, gender and breed.
        loadpetnames();
    }

    /// <summary>
    /// For a logged-on user whose pet list is still empty, binds that user's pets and prefills the
    /// form from the first one. A user with no pets gets the free-text name box instead of the
    /// list.
    /// </summary>
    private void loadpetnames()
    {
        //this code populates the pet names box
        PetDataContext dataContext = new PetDataContext();
        //if user is not logged - display the box to enter petname. otherwise get all the pet names for the user
        petNameTxtBox.Visible = Session["petlog"] == null;
        ddlpetnames.Visible = Session["petlog"] != null;
        if (Session["petlog"] != null)
        {
            // The list is bound only while it is empty, so a later postback does not rebind it and
            // reset the user's choice.
            if (ddlpetnames.Items.Count <= 0)
            {
                //we have to consider user has multiple pets
                if (dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).Count() > 0)
                {
                    ddlpetnames.DataSource = dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString()));
                    ddlpetnames.DataBind();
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
    /// Fills the pet fields from the logged-on user's first pet and makes the text boxes read-only.
    /// This needs Session["petlog"] to be set, because int.Parse is applied to its text.
    /// </summary>
    private void loadpetdata_firstrecord()
    {
        PetDataContext dataContext = new PetDataContext();

        //we have to consider user has multiple pets
        if (dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).Count() > 0)
        {
            Pet result = dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).First();
            if (result != null)
            {
                //if returns single pet - fill out all the pet information
                petNameTxtBox.Text = result.petname;
                petNameTxtBox.ReadOnly = true;
                petWeightTxtBox.Text = result.weight.ToString();
                petWeightTxtBox.ReadOnly = true;
                dobTxtBox.Text = String.Format("{0:d}", result.dob);
                dobTxtBox.ReadOnly = true;
                // Only when Page_Load has bound the lists. FindByValue returns null when the
                // stored type, gender or breed is not in the list, and then setting Selected
                // throws NullReferenceException.
                if (petTypeDropDown.Items.Count > 0)
                {
                    petTypeDropDown.ClearSelection();
                    petTypeDropDown.Items.FindByValue(result.pettypeid.ToString()).Selected = true;
                    // Breed is disabled when the chosen type's text is "Cat", the same rule
                    // petTypeDropDown_OnSelectedIndexChanged applies.
                    breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat";
                    petGenderDropDown.ClearSelection();
                    petGenderDropDown.Items.FindByValue(result.gender).Selected = true;
                    breedDropDown.ClearSelection();
                    breedDropDown.Items.FindByValue(result.breedid.ToString()).Selected = true;
                }
            }
        }
        dataContext.Dispose();
    }

    /// <summary>
    /// Does the same as loadpetdata_firstrecord, but for the pet chosen in ddlpetnames. It looks
    /// the pet up by the selected value through userprofileservice, and a null result leaves the
    /// form as it is.
    /// </summary>
    private void loadpetdata()
    {
        userprofileservice service = new userprofileservice();
        Pet result = service.getpetbyid(ddlpetnames.SelectedValue);
        if (result != null)
        {
            //if returns single pet - fill out all the pet information
            petNameTxtBox.Text = result.petname;
            petNameTxtBox.ReadOnly = true;
            petWeightTxtBox.Text = result.weight.ToString();
            petWeightTxtBox.ReadOnly = true;
            dobTxtBox.Text = String.Format("{0:d}", result.dob);
            dobTxtBox.ReadOnly = true;
            if (petTypeDropDown.Items.Count > 0)
            {
                petTypeDropDown.ClearSelection();
                petTypeDropDown.Items.FindByValue(result.pettypeid.ToString()).Selected = true;
                breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat";
                petGenderDropDown.ClearSelection();
                petGenderDropDown.Items.FindByValue(result.gender).Selected = true;
                breedDropDown.ClearSelection();
                breedDropDown.Items.FindByValue(result.breedid.ToString()).Selected = true;
            }
        }
    }

    /// <summary>
    /// Sets panel visibility again after the event handlers have run, because a login during this
    /// postback changes Session["petlog"] after Page_Load has already chosen the panels.
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
        PanelLoginRegister.Visible = Session["petlog"] == null;
        PanelLoggedOn.Visible = Session["petlog"] != null;

        base.OnPreRender(e);
    }

    /// <summary>
    /// Overrides the DataBind method to set the values of child controls using a ResultItem object.
    /// </summary>
    public override void DataBind()
    {
        // Reads DataItem from the naming container, so this control must sit inside a data-bound
        // item such as a Repeater row, and that DataItem must be a ResultItem or the cast throws.
        ResultItem item = (ResultItem)DataBinder.Eval(NamingContainer, "DataItem");

        // Child bindings run first, and BuildPage then sets the row's values.
        base.DataBind();

        BuildPage(item);
    }

    #endregion Event Handlers.

    #region Helper Methods.

    /// <summary>
    /// Fills the row from one ResultItem: the calendar days, name, address, photos, average rating
    /// and map marker.
    /// </summary>
    protected void BuildPage(ResultItem item)
    {
        using (PetDataContext dataContext = new PetDataContext())
        {
            DateTime startDate = StartDate;
            // Fetches extra days so that seven remain after skipped weekdays are removed. With no
            // SkipDays the range is 7 days; with two skipped weekdays it is 7 + 2 × 3 = 13 days.
            var endDate = startDate.AddDays(7 + SkipDays.Length * (SkipDays.Length + 1));


            ProfessionalDay[] results = new PetService().GetProfessionalCalendarAvailable(
                item.id, startDate, endDate);

            //kick out days that are in the SkipDays list
            var resultsProFiltered = results.Where(d => !SkipDays.Contains(d.date.DayOfWeek)).Take(7);
            
            foreach (var resultProfDay in resultsProFiltered)
            {
                // The service's times are replaced by the item's own calendar times for the same
                // date. A day with no match in the item, or an item without a calendar, ends up
                // with null times.
                if (item.calendar != null)
                {
                    var tmpDay = item.calendar.FirstOrDefault(c => c.date == resultProfDay.date);

                    if (tmpDay != null)
                        resultProfDay.AvailableTimes = tmpDay.AvailableTimes;
                    else
                        resultProfDay.AvailableTimes = null;
                }
                else
                    resultProfDay.AvailableTimes = null;
            }
            // When none of the seven days has a time, the empty message shows in place of the day
            // repeater and the hours table.
            if (resultsProFiltered == null || !resultsProFiltered.Any(pd => pd.AvailableTimes != null && pd.AvailableTimes.Length > 0))
            {
                TDEmpty.Visible = true;
                RepeaterDays.Visible = false;
                hoursTable.Visible = false;
            }
            else
            {
                hoursTable.Visible = true;
                TDEmpty.Visible = false;
                RepeaterDays.DataSource = resultsProFiltered;
                RepeaterDays.DataBind();
            }
            // Renders as "Name (First Last)".
            LiteralName.Text = item.name + " (" + item.firstname + " " + item.lastname + ")";
            // The two address lines are joined with a line break.
            professionalDescription.Text =
                item.address1 + "<br/>" +
                item.address2;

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


            // Only reviews of this professional's appointments that have both ratings set are
            // counted.
            var reviews = dataContext.ProfessionalReviews.Where(pr => pr.Appointment.professionalid == item.id
                && pr.RatingRecommend != null && pr.RatingWaitTime != null);

            if (reviews.Count() > 0)
            {
                // Each review scores the mean of its two ratings, and the scores are averaged over
                // all reviews. The result is rounded up, so an average of 3.2 shows 4 stars; with
                // no reviews the control shows 5.
                double rating = reviews.Select(r => new { Rating = (r.RatingRecommend.Value + r.RatingWaitTime.Value) / 2 })
                    .Sum(r => r.Rating);
                double averageRating = rating / reviews.Count();

                OverallRating.CurrentRating = Convert.ToInt32(Math.Ceiling(averageRating));
            }
            else
            {
                OverallRating.CurrentRating = 5;
            }

            // The marker image name ends in a letter counted from 'A' by MarkerIndex, so index 1
            // gives "B".
            ImageMarker.Src = "http://maps.google.com/mapfiles/marker" + Char.ConvertFromUtf32('A' + MarkerIndex) + ".png";
        }
    }

    

    #endregion Helper Methods.

    /// <summary>
    /// Runs for each day item and binds its nested RepeaterHours. Times are kept when their start
    /// time of day is at least StartTime, their finish is at most EndTime and their start is after
    /// StartDate. For example, with 09:00 to 17:00 a 08:30–09:00 slot is dropped and a 16:30–17:00
    /// slot is kept. Days with null times leave the nested repeater unbound.
    /// </summary>
    protected void RepeaterDays_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        Repeater RepeaterHours = (Repeater)e.Item.FindControl("RepeaterHours");

        var availableTimes = ((ProfessionalDay)e.Item.DataItem).AvailableTimes;



        if (availableTimes != null)
        {
            var validTimes = availableTimes.Where(r => r.start.TimeOfDay >= StartTime.TimeOfDay
                    && r.finish.TimeOfDay <= EndTime.TimeOfDay
                    && r.start > StartDate);



            RepeaterHours.DataSource = validTimes;
            RepeaterHours.DataBind();
        }

    }

    #region Booking Controls.

    protected void LinkConfirm_Click(object sender, EventArgs e)
    {
        // HiddenAppId holds the slot id that the BookTime script received; int.Parse throws if it
        // is empty. From the account lookup on, the code needs a logged-on user in
        // Session["petlog"].
        int appid = int.Parse(HiddenAppId.Value);
        int resid = ReasonID;
        LiteralDetails.InnerText = HiddenTextDetails.Value;

        //user has to provide full pet details
        //check if users already have a pet record in the table - if not insert one


        using (PetDataContext dataContext = new PetDataContext())
        {
            //get the user information

            Account account = dataContext.Accounts.Where(a => a.id == int.Parse(Session["petlog"].ToString())).First();

            string petType = petTypeDropDown.SelectedItem.Text;
            string petSpecialInstructions = "";
            if (specialInstructionsTxtBox.Text.Trim() != "")
                petSpecialInstructions = specialInstructionsTxtBox.Text.Trim();
            DateTime? petDate = null;
            // An empty date of birth becomes null. Otherwise the text is converted with the
            // current culture.
            if (dobTxtBox.Text != "")
                petDate = Convert.ToDateTime(dobTxtBox.Text);

            // A pet record is inserted only when the user has none. Users who already have pets
            // keep their records, and the typed values go only into the booking. An empty name is
            // stored as "Unknown", and an empty or non-numeric weight makes decimal.Parse throw.
            if (dataContext.Pets.Where(p => p.userid == int.Parse(Session["petlog"].ToString())).Count() <= 0)
            {
                petNameTxtBox.Text = String.IsNullOrEmpty(petNameTxtBox.Text) ? "Unknown" : petNameTxtBox.Text;
                Pet pet = new Pet()
                {
                    userid = int.Parse(Session["petlog"].ToString()),
                    petname = petNameTxtBox.Text,
                    pettypeid = int.Parse(petTypeDropDown.SelectedValue),
                    gender = petGenderDropDown.SelectedValue,
                    breedid = int.Parse(breedDropDown.SelectedValue),
                    weight = decimal.Parse(petWeightTxtBox.Text),
                    dob = petDate
                };
                dataContext.Pets.InsertOnSubmit(pet);
                dataContext.SubmitChanges();
            }

            // Books the chosen slot for the session user with the single reason, the pet details
            // as text and the new-client choice.
            BookingResult bookingResult = new PetService().BookAppointments_new(appid, int.Parse(Session["petlog"].ToString()),
                                new int[] { resid }, 
                                petType, //pet type
                                petSpecialInstructions, //special instructions
                                petNameTxtBox.Text,
                                petWeightTxtBox.Text,
                                petGenderDropDown.SelectedItem.Text,
                                breedDropDown.SelectedItem.Text,
                                temperamentTxtBox.Text,
                                petDate,
                                 rdb_newclient.Checked

                                );
            // On failure the service's error message is shown and the method returns before the
            // confirmation view is set.
            if (bookingResult.success)
            {
                SmtpClient client = new SmtpClient();
                MailAddress sentFrom = new MailAddress("info@bookingsite.example", "MyPetAppointments");
                // Any failure in the slot lookup, template reading or address building is
                // swallowed, so a successful booking still reaches the confirmation view even if
                // no email goes out.
                try
                {
                    AvailableTime availableTime = dataContext.AvailableTimes.Where(avt => avt.id == appid).First();

                    //transmisable email
                    string txtMailMessage = File.ReadAllText(HttpContext.Current.Server.MapPath("~/emails/confirm_template.html"));
                    // Fills the customer template placeholders with the booking text, the
                    // professional's name, the practice name, and the customer's name with a new
                    // or existing customer note.
                    txtMailMessage = txtMailMessage.Replace("{details}", HiddenTextDetails.Value)
                               .Replace("{professional}", availableTime.Professional.firstname + " " + availableTime.Professional.lastname)
                              .Replace("{practice}", availableTime.Professional.Account.name)
                              .Replace("{firstname}", account.firstname)
                              .Replace("{isnewcustomer}", account.firstname + " " + account.lastname + (rdb_newclient.Checked ? " is a new customer." : " is an existing customer."));

                    MailAddress sendTo = new MailAddress(account.email);
                    MailMessage mailMessage = new MailMessage(sentFrom, sendTo) {
                                                                    Subject = "Your appointment at bookingsite.example",
                                                                    IsBodyHtml = true,
                                                                    Body = txtMailMessage
                                            };

                    //Added notification control for customer email
                    try
                    {
                        // The customer is emailed only when notifyemail is true; null or false
                        // skips the send, and send errors are ignored.
                        if (account.notifyemail != null)
                        {
                            if (account.notifyemail == true)
                                client.Send(mailMessage);
                        }
                    }
                    catch
                    {
                    }

                    //email to professional
                    txtMailMessage = File.ReadAllText(HttpContext.Current.Server.MapPath("~/emails/appointment_template.html"));

                    // The professional's email body is built from the account contact details and
                    // the pet fields. Special instructions are HTML-encoded, and their newlines
                    // become line breaks.
                    string bodyDetails = "<p>" + account.firstname + " " + account.lastname +
                        " made an appointment for " + HiddenTextDetails.Value + "</p>";
                    bodyDetails += "<p>Email: " + account.email + "<br/>Phone: " + account.phone + "</p>";
                    // The pet name and type line is added only when the selected type text is not
                    // empty; the weight, gender, breed, temperament and birth date lines follow in
                    // either case.
                    if (petType != "")
                        bodyDetails += "<p>Pet Name: " + petNameTxtBox.Text + " <br />Pet type: " + petType ;
                    bodyDetails += "<br />Pet Weight: " + petWeightTxtBox.Text + " <br />Pet Gender: " + petGenderDropDown.SelectedValue;
                    bodyDetails += "<br />Breed: " + breedDropDown.SelectedItem.Text + " <br />Pet Temperament: " + temperamentTxtBox.Text;
                    bodyDetails += "<br />Pet date of birth: " + dobTxtBox.Text + "</p>";
                    if(petSpecialInstructions.Trim() != "")
                        bodyDetails += "<p>Special instructions: <br/>" + HttpUtility.HtmlEncode(petSpecialInstructions).Replace("\n", "<br/>") + ".</p>";
                    txtMailMessage = txtMailMessage.Replace("{details}", bodyDetails);

                    sendTo = new MailAddress(availableTime.Professional.Account.email);
                    mailMessage = new MailMessage(sentFrom, sendTo) { 
                                                                        Subject = "New appointment at bookingsite.example",
                                                                        IsBodyHtml = true,
                                                                        Body = txtMailMessage 
                                                                    };
         

                    //Added notification control for professional email
                    try
                    {
                        // The professional is emailed only when their notifyemail flag is true.
                        if (availableTime.Professional.notifyemail != null)
                        {
                            if (availableTime.Professional.notifyemail == true)
                                client.Send(mailMessage);
                        }
                    }
                    catch
                    {
                    }

                    //send mail to admin

                    sendTo = new MailAddress(ConfigurationManager.AppSettings["AdminMailAddress"],
                                            ConfigurationManager.AppSettings["AdminMailAddressName"]);
                    // The admin copy reuses the professional's body, goes to the address and name
                    // in AppSettings with two Bcc recipients, and is sent regardless of any notify
                    // flag.
                    mailMessage = new MailMessage(sentFrom, sendTo);
                    mailMessage.Bcc.Add(new MailAddress("support@bookingsite.example", "MyPetAppointments")); 
                    mailMessage.Bcc.Add(new MailAddress("admin@bookingsite.example", "Site Admin")); 
                    mailMessage.Subject = "New appointment at bookingsite.example";
                    mailMessage.IsBodyHtml = true;
                    mailMessage.Body = txtMailMessage;

                    try
                    {
                        client.Send(mailMessage);
                    }
                    catch
                    {
                    }
                }
                catch (Exception)
                {
                }


                


                // Removes the confirm button once the booking has succeeded.
                LinkConfirm.Visible = false;

            }
            else
            {
                LabelBookMsg.Text = bookingResult.errormsg;
                return;
            }
        }

        // Switches the dialog to the confirmation view: it hides the pet form and the
        // visited-before choice and shows the close button, which posts back to refresh the
        // calendar.
        LabelBookingTitle.InnerText = "Confirmation";
        LiteralDetails.InnerText = "Your appointment for " + HiddenTextDetails.Value + " has been made. " +
                                    "You will receive a confirmation email shortly.";
        LinkConfirm.Visible = false;
        ctrl_container.Visible = false;
        visited_before.Visible = false;
        LinkClose.Visible = true;
    }

    /// <summary>
    /// Formats minutes as whole hours plus an optional half hour: 30 gives "30 min", 60 gives "1
    /// hr", 90 gives "1 hr 30 min" and 150 gives "2 hr 30 min". Values of 30 or less other than 30
    /// give an empty string.
    /// </summary>
    protected string GetDuration(int m)
    {
        var duration = "";

        if (m > 30)
        {
            duration += (m / 60) + " hr";
        }
        if ((m % 60) == 30)
        {
            if (duration != "")
                duration = duration + " ";
            duration += "30 min";
        }

        return duration;
    }

    /// <summary>
    /// After a login inside the dialog, shows the logged-on panel and registers the BookTime
    /// startup script so the booking dialog reopens for the same slot. The slot's start is
    /// formatted as 12-hour time with AM/PM, then the weekday, month name, day and year.
    /// </summary>
    protected void LoginRegister_LoggedOn(object sender, EventArgs e)
    {
        PanelLoggedOn.Visible = true;
        PanelLoginRegister.Visible = false;
        
        LiteralDetails.InnerText = HiddenTextDetails.Value;
        int appid = int.Parse(HiddenAppId.Value);
        
        DateTime date;
        using (PetDataContext dataContext = new PetDataContext())
        {
            // First throws if no AvailableTimes row has the hidden slot id.
            date = dataContext.AvailableTimes.Where(a => a.id == appid).First().start;
        }
        ScriptManager.RegisterStartupScript(PanelLoggedOn, typeof(Controls_ProfessionalItemRow_2), "Popup",
                                                                    "BookTime(\"" + dialogBook.ClientID + "\",\"" + HiddenAppId.ClientID + "\",\"" +
                                                                        LiteralDetails.ClientID + "\",\"" + HiddenTextDetails.ClientID + "\"," + appid + ",\"" +
                                                                        date.ToString("hh:mmtt, dddd, MMMM dd, yyyy") + "\",\"" + Userid + "\");"
                                                                    , true);

        //this code populates the pet names box
        petNameTxtBox.Visible = Session["petlog"] == null;
        ddlpetnames.Visible = Session["petlog"] != null;
        
        // The session now holds the user, so this binds the user's pets and prefills the form from
        // the first one.
        loadpetnames();

    }
    /// <summary>
    /// Disables the breed list when the chosen type's text is "Cat".
    /// </summary>
    protected void petTypeDropDown_OnSelectedIndexChanged(object sender, EventArgs e)
    {
        breedDropDown.Enabled = petTypeDropDown.SelectedItem.Text != "Cat";
    }

    /// <summary>
    /// Choosing another pet refills the form from that pet's stored record, locks the text fields
    /// and shows the close button.
    /// </summary>
    protected void ddlpet_names_selectindexchanged(object sender, EventArgs e)
    {
        loadpetdata();
        LinkClose.Visible = true;
    }




    #endregion Booking Controls.
}
