using System;
using System.Linq;
using System.Web.UI.WebControls;

namespace ASP
{
    /// <summary>
    /// Logs a user on with email and password, or registers a new account; either way Session["petlog"]
    /// becomes the account's id and LoggedOn is raised.
    /// </summary>
    public partial class controls_loginregister_ascx : System.Web.UI.UserControl
    {
        protected TextBox LoginEmail;
        protected TextBox LoginPassword;
        protected Label LabelLoginMsg;
        protected TextBox RegisterFirstName;
        protected TextBox RegisterLastName;
        protected TextBox RegisterEmail;
        protected TextBox RegisterPhone;
        protected TextBox RegisterPassword;

        public event EventHandler LoggedOn;

        protected void ButtonLogin_Click(object sender, EventArgs e)
        {
            using (PetDataContext dataContext = new PetDataContext())
            {
                Account account = dataContext.Accounts.FirstOrDefault(a => a.email == LoginEmail.Text.Trim());
                if (account == null || account.password != LoginPassword.Text)
                    LabelLoginMsg.Text = "Wrong email or password.";
                else
                    LogOn(account);
            }
        }

        protected void ButtonRegister_Click(object sender, EventArgs e)
        {
            using (PetDataContext dataContext = new PetDataContext())
            {
                Account account = new Account
                {
                    firstname = RegisterFirstName.Text.Trim(),
                    lastname = RegisterLastName.Text.Trim(),
                    email = RegisterEmail.Text.Trim(),
                    phone = RegisterPhone.Text.Trim(),
                    password = RegisterPassword.Text,
                    notifyemail = true
                };
                dataContext.Accounts.InsertOnSubmit(account);
                dataContext.SubmitChanges();
                LogOn(account);
            }
        }

        private void LogOn(Account account)
        {
            Session["petlog"] = account.id;
            if (LoggedOn != null)
                LoggedOn(this, EventArgs.Empty);
        }
    }
}
