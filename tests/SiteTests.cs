/*
 * End-to-end tests that drive the running site with Browser posts, then check the returned HTML,
 * the SQLite rows and the mail files. Form field names are a repeater row's UniqueID prefix plus
 * the control path inside that row. Because the database is shared across the whole class, each
 * test books its own time ids and registers its own email addresses. Rows that one test adds
 * therefore do not change what the others assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace MyPetAppointments.Tests
{
    /// <summary>
    /// xUnit builds one Site for all tests of this class and disposes it after the last one.
    /// </summary>
    public class SiteTests : IClassFixture<Site>
    {
        const string List = "Default.aspx?resid=1";
        const string One = "Professional.aspx?id=1&catid=1&resid=1";
        /// <summary>
        /// ctl00 and ctl01 are the repeater items with ItemIndex 0 and 1.
        /// </summary>
        const string Row0 = "RepeaterProfessionals$ctl00$Row$";
        const string Row1 = "RepeaterProfessionals$ctl01$Row$";
        static readonly DateTime Tomorrow = DateTime.Today.AddDays(1);

        /// <summary>
        /// Posts the given row's login button together with HiddenAppId, so a successful logon
        /// opens that row's booking form for that time. The defaults are an account present in the
        /// tests' data.
        /// </summary>
        static Browser LogIn(string url, string row, int appId, string password = "secret", string email = "bob@example.com")
        {
            Browser browser = new Browser();
            browser.Get(url);
            browser.Post(new Dictionary<string, string>
            {
                { row + "HiddenAppId", appId.ToString() },
                { row + "PanelLoginRegister$LoginEmail", email },
                { row + "PanelLoginRegister$LoginPassword", password },
                { row + "PanelLoginRegister$ButtonLogin", "Log in" }
            });
            return browser;
        }

        /// <summary>
        /// Registers on the first row of the list. Callers give each call a new email, because
        /// logon matches the first account with that email.
        /// </summary>
        static Browser Register(string email, int appId)
        {
            Browser browser = new Browser();
            browser.Get(List);
            browser.Post(new Dictionary<string, string>
            {
                { Row0 + "HiddenAppId", appId.ToString() },
                { Row0 + "PanelLoginRegister$RegisterFirstName", "Nia" },
                { Row0 + "PanelLoginRegister$RegisterLastName", "New" },
                { Row0 + "PanelLoginRegister$RegisterEmail", email },
                { Row0 + "PanelLoginRegister$RegisterPhone", "555-0199" },
                { Row0 + "PanelLoginRegister$RegisterPassword", "pw" },
                { Row0 + "PanelLoginRegister$ButtonRegister", "Register" }
            });
            return browser;
        }

        /// <summary>
        /// An ImageButton click is posted as its name plus .x and .y coordinates. The
        /// HiddenTextDetails text reappears in the result, for example "the time 4" gives "Your
        /// appointment for the time 4 has been made.".
        /// </summary>
        static string[] Confirm(Browser browser, string row, string appId)
        {
            return Site.MailsFrom(() => browser.Post(new Dictionary<string, string>
            {
                { row + "HiddenAppId", appId },
                { row + "HiddenTextDetails", "the time " + appId },
                { row + "LinkConfirm.x", "1" },
                { row + "LinkConfirm.y", "1" }
            }));
        }

        /// <summary>
        /// Page_PreRender rebinds the rows only on a first GET or when __EVENTARGUMENT is
        /// RefreshCalendar. A plain postback keeps the old rows, so a booked time disappears only
        /// after this.
        /// </summary>
        static void RefreshCalendar(Browser browser)
        {
            browser.Post(new Dictionary<string, string> { { "__EVENTARGUMENT", "RefreshCalendar" } });
        }

        static int[] TimeIds(string page)
        {
            // Takes the fifth argument of each BookTime call inside a class="time" element. For
            // example, BookTime("a","b","c","d",7, gives 7.
            return Regex.Matches(page, "class=\"time\"[^>]*BookTime\\((?:\"[^\"]*\",){4}(\\d+),")
                .Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        }

        static string[] To(string[] mails)
        {
            // Takes the first address on each mail's To: line and sorts the results, because file
            // order is not fixed.
            return mails.Select(m => Regex.Match(m, "^To: .*?([\\w.]+@[\\w.]+)", RegexOptions.Multiline).Groups[1].Value).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void DefaultListsEveryProfessionalWithRatingAndFreeTimes()
        {
            string page = new Browser().Get(List);

            Assert.Contains("<h2>Happy Paws (Anna Smith)</h2>", page);
            Assert.Contains("1 Main Street<br/>Springfield", page);
            Assert.Contains("ProfessionalImage.aspx?professionalid=1", page);
            Assert.Contains("markerA.png", page);
            Assert.Contains("markerC.png", page);
            Assert.Contains(Tomorrow.ToString("dddd, MMM d"), page);
            // reviews (5+4)/2 and (3+4)/2 average 3.5, rounded up; no reviews is 5
            Assert.Contains("class=\"rating\">&#9733;&#9733;&#9733;&#9733;&#9734;<", page);
            Assert.Contains("class=\"rating\">&#9733;&#9733;&#9733;&#9733;&#9733;<", page);
            Assert.Contains("9:00 AM (30 min)", page);
            Assert.Contains("10:00 AM (1 hr)", page);
            Assert.Contains("1:00 PM (1 hr 30 min)", page);
            // Exactly one professional has no free time in the shown range.
            Assert.Single(Regex.Matches(page, "No free times this week."));
        }

        [Fact]
        public void QueryOptionsSetTheTimeWindowStartDateAndSkippedDays()
        {
            Browser browser = new Browser();

            // Time 1 starts at 9:00 AM, before the 09:30 window, so it is dropped.
            int[] window = TimeIds(browser.Get(List + "&from=09:30&to=12:00"));
            Assert.Contains(2, window);
            Assert.DoesNotContain(1, window);
            Assert.DoesNotContain(3, window);

            // The default range is today plus 7 days. Starting tomorrow moves the range one day
            // later, which takes in time 7.
            Assert.DoesNotContain(7, TimeIds(browser.Get(List)));
            int[] fromTomorrow = TimeIds(browser.Get(List + "&date=" + Tomorrow.ToString("yyyy-MM-dd")));
            Assert.Contains(1, fromTomorrow);
            Assert.Contains(7, fromTomorrow);

            // One skipped day widens the range to 7 + 1 × (1 + 1) = 9 days, which reaches time 7.
            // Time 1, on tomorrow's weekday, is skipped.
            int[] skipped = TimeIds(browser.Get(List + "&skip=" + Tomorrow.DayOfWeek));
            Assert.DoesNotContain(1, skipped);
            Assert.Contains(7, skipped);
        }

        [Fact]
        public void ProfessionalPageShowsThatProfessionalsRow()
        {
            string page = new Browser().Get(One);

            Assert.Contains("<h2>Happy Paws (Anna Smith)</h2>", page);
            Assert.DoesNotContain("Vet Corner", page);
            Assert.Contains("10:00 AM (1 hr)", page);
        }

        [Fact]
        public void ProfessionalImageWritesThePhoto()
        {
            // The handle count must not grow. The request's PetDataContext closes its connection,
            // and SqlServerStandIn.Connection.Close disposes the commands that would otherwise
            // keep the file open.
            int open = Site.OpenDatabaseFiles();
            byte[] photo = new Browser().GetBytes("ProfessionalImage.aspx?professionalid=1");
            Assert.True(Site.OpenDatabaseFiles() <= open);

            // The PNG signature's first four bytes, then the stored photo's exact length.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, photo.Take(4));
            Assert.Equal(69, photo.Length);
        }

        [Fact]
        public void RegisterAndLogInOpenTheBookingForm()
        {
            Browser wrong = LogIn(List, Row0, 1, "wrong");
            Assert.Contains("Wrong email or password.", wrong.Page);
            // A failed logon leaves the row without the booking form's confirm link.
            Assert.DoesNotContain(Row0 + "LinkConfirm", wrong.Page);

            Browser registered = Register("reg@example.com", 1);
            Assert.Contains(Row0 + "LinkConfirm", registered.Page);
            // Time 1 appears in the booking details as 09:00AM on tomorrow's weekday.
            Assert.Contains(",1,\"09:00AM, " + Tomorrow.ToString("dddd"), registered.Page);
            // The stored password is the salted hash, not "pw", and notifyemail true is stored as
            // 1.
            Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM Accounts WHERE email = 'reg@example.com' AND notifyemail = 1 AND password <> 'pw'"));
            // The new account can log on again, which exercises Hash's reuse of the stored salt.
            Assert.Contains(Row0 + "LinkConfirm", LogIn(List, Row0, 1, "pw", "reg@example.com").Page);

            Browser bob = LogIn(List, Row0, 1);
            Assert.Contains(Row0 + "LinkConfirm", bob.Page);
            Assert.Contains(",1,\"09:00AM, " + Tomorrow.ToString("dddd"), bob.Page);
        }

        [Fact]
        public void PetFieldsShowTheUsersPets()
        {
            Browser bob = LogIn(List, Row0, 1);
            Dictionary<string, string> fields = Browser.Fields(bob.Page);
            Assert.Equal("1", fields[Row0 + "ddlpetnames"]);
            Assert.Equal("4.5", fields[Row0 + "petWeightTxtBox"]);
            Assert.Equal("2", fields[Row0 + "petTypeDropDown"]);
            Assert.False(fields.ContainsKey(Row0 + "breedDropDown")); // a cat has no breed to choose

            // __EVENTTARGET names the dropdown, so the server runs its change handler as an
            // auto-postback would. The form then refills from pet 2.
            bob.Post(new Dictionary<string, string> { { "__EVENTTARGET", Row0 + "ddlpetnames" }, { Row0 + "ddlpetnames", "2" } });
            fields = Browser.Fields(bob.Page);
            Assert.Equal("30", fields[Row0 + "petWeightTxtBox"]);
            Assert.Equal("1", fields[Row0 + "petTypeDropDown"]);
            Assert.Equal("2", fields[Row0 + "breedDropDown"]);
        }

        [Fact]
        public void ConfirmOnTheListBooksMailsAndRemovesTheTime()
        {
            Browser nia = Register("nia@example.com", 4);
            // No button is pressed. This post only puts the pet details on the returned page, and
            // Confirm then carries them through Browser.Fields.
            nia.Post(new Dictionary<string, string>
            {
                { Row0 + "petNameTxtBox", "Fido" }, { Row0 + "petWeightTxtBox", "12" }, { Row0 + "dobTxtBox", "2021-01-02" },
                { Row0 + "specialInstructionsTxtBox", "Fish & chips" }
            });
            string[] mails = Confirm(nia, Row0, "4");
            // The professional's mail shows "Mixed" when no breed was chosen and HTML-encodes the
            // instructions.
            string owner = mails.Single(m => m.Contains("To: anna@happypaws.example"));
            Assert.Contains("Breed: Mixed", owner);
            Assert.Contains("Fish &amp; chips", owner);

            Assert.Contains("Your appointment for the time 4 has been made.", nia.Page);
            Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM Appointments a JOIN Accounts u ON u.id = a.userid WHERE a.availabletimeid = 4 AND a.professionalid = 1 AND u.email = 'nia@example.com' AND a.petname = 'Fido'"));
            // Registration left Nia with no pet, so the booking stored Fido.
            Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM Pets WHERE petname = 'Fido' AND weight = 12"));
            Assert.Equal(new[] { "admin@mypetappointments.example", "anna@happypaws.example", "nia@example.com" }, To(mails));
            RefreshCalendar(nia);
            Assert.DoesNotContain(4, TimeIds(nia.Page));
            // Time 6 remains, so only the booked time leaves the list.
            Assert.Contains(6, TimeIds(nia.Page));

            // Dan types no birth date, so the stored pet's dob is NULL. Logging on afterwards
            // still works.
            Browser dan = Register("dan@example.com", 11);
            dan.Post(new Dictionary<string, string> { { Row0 + "petNameTxtBox", "Bo" }, { Row0 + "petWeightTxtBox", "3" } });
            Confirm(dan, Row0, "11");
            Assert.Contains("Your appointment for the time 11 has been made.", dan.Page);
            Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM Pets WHERE petname = 'Bo' AND dob IS NULL"));
            Assert.Contains(Row0 + "LinkConfirm", LogIn(List, Row0, 11, "pw", "dan@example.com").Page);
        }

        [Fact]
        public void ConfirmOnTheProfessionalPageBooksMailsAndRemovesTheTime()
        {
            Browser bob = LogIn(One, Row0, 5);
            bob.Post(new Dictionary<string, string> { { Row0 + "specialInstructionsTxtBox", "Fish & chips" } });
            string[] mails = Confirm(bob, Row0, "5");

            Assert.Contains("Your appointment for the time 5 has been made.", bob.Page);
            // userid 4 is Bob, and Tom comes from his stored pets.
            Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM Appointments WHERE availabletimeid = 5 AND userid = 4 AND petname = 'Tom'"));
            // On this page the mails go to the backup address, where the list page mails the
            // admin.
            Assert.Equal(new[] { "anna@happypaws.example", "backup@mypetappointments.example", "bob@example.com" }, To(mails));
            Assert.Contains("Fish &amp; chips", mails.Single(m => m.Contains("To: anna@happypaws.example")));
            RefreshCalendar(bob);
            Assert.DoesNotContain(5, TimeIds(bob.Page));
        }

        [Fact]
        public void CloseOnTheProfessionalPageReturnsToItAndButton1Answers()
        {
            Browser browser = new Browser();
            browser.Get(One);
            // Close is posted together with RefreshCalendar. Because rows rebind in PreRender,
            // after the click events, the close handler still finds its row and redirects to the
            // same URL with its query.
            HttpResponseMessage close = browser.Post(new Dictionary<string, string>
            {
                { "__EVENTARGUMENT", "RefreshCalendar" }, { Row0 + "LinkClose.x", "1" }, { Row0 + "LinkClose.y", "1" }
            });
            Assert.Equal(HttpStatusCode.Found, close.StatusCode);
            Assert.Equal("/" + One, close.Headers.Location.OriginalString);

            browser.Get(One);
            browser.Post(new Dictionary<string, string> { { Row0 + "Button1", "Test" } });
            Assert.StartsWith("click works", browser.Page);
        }

        [Fact]
        public void BookingATakenTimeShowsTheErrorAndStoresNothing()
        {
            Browser bob = LogIn(List, Row0, 1);
            // Time 9 is already booked in the tests' data. Its single appointment row stays alone,
            // and no mail is sent.
            string[] mails = Confirm(bob, Row0, "9");

            Assert.Contains("Sorry, this time is no longer available.", bob.Page);
            Assert.DoesNotContain("has been made", bob.Page);
            Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM Appointments WHERE availabletimeid = 9"));
            Assert.Empty(mails);
        }

        [Fact]
        public void APetIsStoredOnlyForAUserWithNoneAndMailsFollowNotifyEmail()
        {
            Browser bob = LogIn(List, Row1, 8);
            string[] mails = Confirm(bob, Row1, "8");

            Assert.Equal(1, Site.Count("SELECT COUNT(*) FROM Appointments WHERE availabletimeid = 8"));
            // Two is the number of pets Bob already had (pets 1 and 2 in
            // PetFieldsShowTheUsersPets), so no pet was added.
            Assert.Equal(2, Site.Count("SELECT COUNT(*) FROM Pets WHERE userid = 4"));
            // Vet Corner's professional has notifyemail off
            Assert.Equal(new[] { "admin@mypetappointments.example", "bob@example.com" }, To(mails));
        }

        [Fact]
        public void AnExceptionInConfirmOnTheProfessionalPageIsMailedToTheAdmin()
        {
            Browser bob = LogIn(One, Row0, 1);
            // An empty HiddenAppId makes the confirm throw FormatException. The exception is
            // mailed to the admin only.
            string[] mails = Confirm(bob, Row0, "");

            Assert.Equal(new[] { "admin@mypetappointments.example" }, To(mails));
            Assert.Contains("FormatException", mails[0]);
        }
    }
}
