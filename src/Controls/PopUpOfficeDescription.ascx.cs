namespace ASP
{
    /// <summary>
    /// The office description pop-up; ProfessionalItemRow_2 only declares a field of this type.
    /// </summary>
    public class controls_popupofficedescription_ascx : System.Web.UI.UserControl
    {
    }
}
