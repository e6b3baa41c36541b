// Stand-in for AjaxControlToolkit's Rating, which no registry here serves: it only shows CurrentRating
// as that many filled stars out of five.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class Rating : WebControl
    {
        public int CurrentRating
        {
            get { return (ViewState["CurrentRating"] as int?) ?? 0; }
            set { ViewState["CurrentRating"] = value; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int star = 1; star <= 5; star++)
                writer.Write(star <= CurrentRating ? "&#9733;" : "&#9734;");
        }
    }
}
