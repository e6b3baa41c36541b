/*
 * Logs on or registers from one user control, and both paths end in LogOn, which records the
 * account id in session and raises LoggedOn for the hosting page. Logging on re-derives the typed
 * password's hash with the salt held in the stored value and compares the two strings, while
 * registering stores a hash with a fresh salt. Each click handler opens its own PetDataContext and
 * disposes it when done.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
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
                // The typed address is trimmed before the comparison, the same way registration
                // trimmed it before storing it. No match gives null, which the next line treats
                // like a wrong password, so the message does not reveal which of the two was
                // wrong.
                Account account = dataContext.Accounts.FirstOrDefault(a => a.email == LoginEmail.Text.Trim());
                // Passing the stored value makes Hash reuse its salt, so the right password
                // reproduces the stored "salt:hash" string exactly.
                if (account == null || account.password != Hash(LoginPassword.Text, account.password))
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
                    password = Hash(RegisterPassword.Text, null),
                    notifyemail = true
                };
                dataContext.Accounts.InsertOnSubmit(account);
                // This must come before LogOn: id is generated by the database and is filled into
                // account only by SubmitChanges, so Session would otherwise get 0.
                dataContext.SubmitChanges();
                LogOn(account);
            }
        }

        /// <summary>
        /// The password's PBKDF2 hash as "salt:hash", with the salt of stored (a hash of this form), or a new one.
        /// </summary>
        private static string Hash(string password, string stored)
        {
            byte[] salt = new byte[16];
            if (stored == null)
                RandomNumberGenerator.Create().GetBytes(salt);
            else
                salt = Convert.FromBase64String(stored.Split(':')[0]);
            // PBKDF2 with HMAC-SHA256, 10000 iterations and a 32-byte key. Base64 of the 16-byte
            // salt is 24 characters and of the 32-byte key 44, so the stored value is 24 + 1 + 44
            // = 69 characters. Base64 never contains ':', so splitting on it recovers the salt.
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000, HashAlgorithmName.SHA256))
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(32));
        }

        private void LogOn(Account account)
        {
            Session["petlog"] = account.id;
            // Raising the event with no subscriber would throw NullReferenceException, hence the
            // check.
            if (LoggedOn != null)
                LoggedOn(this, EventArgs.Empty);
        }
    }
}
