using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MyPetAppointments
{
    /// <summary>
    /// Default.aspx and Professional.aspx: a row a professional (only ?id when given) with the week's free times.
    /// ?resid is the visit reason; ?date, ?from, ?to, ?skip (day names) and ?small change what the rows show.
    /// </summary>
    public class ProfessionalsPage : Page
    {
        protected Repeater RepeaterProfessionals;

        // after the postback events, so that a row's own close button still finds its row
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (!IsPostBack || Request.Form["__EVENTARGUMENT"] == "RefreshCalendar")
            {
                RepeaterProfessionals.DataSource = GetResultItems();
                RepeaterProfessionals.DataBind();
            }
        }

        private ResultItem[] GetResultItems()
        {
            string id = Request.QueryString["id"];
            DateTime start = Request.QueryString["date"] == null ? DateTime.Today : DateTime.Parse(Request.QueryString["date"]);
            DateTime end = start.AddDays(7 + SkipDays.Length * (SkipDays.Length + 1));

            using (PetDataContext dataContext = new PetDataContext())
            {
                return dataContext.Professionals.ToList()
                    .Where(p => id == null || p.id.ToString() == id)
                    .Select(p => new ResultItem
                    {
                        id = p.id,
                        name = p.Account.name,
                        firstname = p.firstname,
                        lastname = p.lastname,
                        address1 = p.Account.address1,
                        address2 = p.Account.address2,
                        image = p.image,
                        calendar = new PetService().GetProfessionalCalendarAvailable(p.id, start, end)
                    })
                    .ToArray();
            }
        }

        private DayOfWeek[] SkipDays
        {
            get
            {
                string skip = Request.QueryString["skip"];
                return skip == null ? new DayOfWeek[0]
                    : skip.Split(',').Select(d => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), d, true)).ToArray();
            }
        }

        // Both row controls have these properties but no common type, hence dynamic.
        protected void RepeaterProfessionals_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            dynamic row = e.Item.FindControl("Row");
            row.MarkerIndex = e.Item.ItemIndex;
            row.ReasonID = int.Parse(Request.QueryString["resid"] ?? "0");
            row.SkipDays = SkipDays;
            row.SmallHeaders = Request.QueryString["small"] != null;
            if (Request.QueryString["date"] != null)
                row.StartDate = DateTime.Parse(Request.QueryString["date"]);
            if (Request.QueryString["from"] != null)
                row.StartTime = DateTime.Parse(Request.QueryString["from"]);
            if (Request.QueryString["to"] != null)
                row.EndTime = DateTime.Parse(Request.QueryString["to"]);
        }
    }

    /// <summary>
    /// ProfessionalImage.aspx?professionalid=N: that professional's photo.
    /// </summary>
    public class ProfessionalImagePage : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            int id = int.Parse(Request.QueryString["professionalid"]);
            using (PetDataContext dataContext = new PetDataContext())
            {
                Response.ContentType = "image/png";
                Response.BinaryWrite(dataContext.Professionals.First(p => p.id == id).image);
            }
        }
    }
}
