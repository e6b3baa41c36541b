/*
 * Builds a test copy of the site, starts it with start.sh and waits until the first page answers.
 * Tests can then read its SQLite file directly, count the server's open handles on that file, and
 * collect the mail files an action causes. Browser is a small HTTP client that keeps cookies
 * across requests and rebuilds a page's form from its HTML. That way each postback carries the
 * ViewState and other hidden fields, as a browser's would. Every request blocks on the async
 * HttpClient call through Result.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace MyPetAppointments.Tests
{
    /// <summary>
    /// A copy of src/ with a fresh database (schema.sql + data.sql), served by start.sh on port 8181.
    /// </summary>
    public class Site : IDisposable
    {
        public const string Address = "http://127.0.0.1:8181/";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "mypetappointments-tests");
        readonly Process server;

        public Site()
        {
            // Four levels up from the test assembly's folder is taken as the repository root,
            // which must hold src, tests and start.sh.
            string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            // Removes the previous copy, copies src, and deletes any mail folder and database
            // copied with it. It then pipes the schema and the tests' own rows into a new SQLite
            // file, so each fixture starts from the same data. Paths are wrapped in single quotes
            // because Run puts the whole command inside double quotes.
            Run("rm -rf '" + Root + "' && cp -r '" + repo + "/src' '" + Root + "' && rm -rf '" + Root + "/App_Data/mail' '" + Root + "/App_Data/Pet.db'"
                + " && cat '" + Root + "/App_Data/schema.sql' '" + repo + "/tests/data.sql' | sqlite3 '" + Root + "/App_Data/Pet.db'");
            ProcessStartInfo start = new ProcessStartInfo("bash", "'" + repo + "/start.sh'") { UseShellExecute = false };
            // The port must match Address.
            start.EnvironmentVariables["PORT"] = "8181";
            start.EnvironmentVariables["WEBROOT"] = Root;
            server = Process.Start(start);
            // Tries up to 240 times with a one-second pause after each failure, so the wait is
            // four minutes or more.
            for (int i = 0; i < 240; i++)
            {
                try
                {
                    // GetStringAsync(...).Result wraps a refused connection or an error status in
                    // AggregateException, which is what the loop waits out. The first answered
                    // request ends the wait.
                    new Browser().Get("Default.aspx?resid=1");
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(1000);
                }
            }
            throw new TimeoutException("the site did not start");
        }

        public void Dispose()
        {
            // Sends SIGTERM to the bash process running start.sh, then waits at most ten seconds
            // for it to exit.
            Run("kill -TERM " + server.Id);
            server.WaitForExit(10000);
        }

        static void Run(string command)
        {
            // The command goes inside double quotes, so it may contain single quotes but no
            // unescaped double quote.
            Process.Start(new ProcessStartInfo("bash", "-c \"" + command + "\"") { UseShellExecute = false }).WaitForExit();
        }

        public static long Count(string sql)
        {
            // Opens its own connection to the same file the site uses and returns the first column
            // of the first row. For example, a COUNT(*) matching one row gives 1.
            using (DbConnection connection = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                connection.ConnectionString = "Data Source=" + Root + "/App_Data/Pet.db";
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>How many handles on the database the site's process holds open.</summary>
        public static int OpenDatabaseFiles()
        {
            // pgrep finds the server by "applications=/:" followed by Root on its command line.
            // The [a] keeps the pattern from matching the bash command that carries it, whose text
            // reads "[a]pplications". The ls -l output lists each descriptor's target, and grep -c
            // counts those that name Pet.db.
            ProcessStartInfo start = new ProcessStartInfo("bash", "-c \"ls -l /proc/$(pgrep -f '[a]pplications=/:" + Root + "/')/fd | grep -c Pet.db\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // grep -c prints the count followed by a newline, which int.Parse accepts as trailing
            // white space.
            return int.Parse(Process.Start(start).StandardOutput.ReadToEnd());
        }

        /// <summary>The .eml files that the action makes the site write.</summary>
        public static string[] MailsFrom(Action action)
        {
            string folder = Path.Combine(Root, "App_Data/mail");
            // Only names absent before the action count as its mail. The files are read as soon as
            // the action returns, so mail written later is missed. Directory.GetFiles gives no
            // fixed order, which is why SiteTests sorts recipients.
            string[] before = Directory.GetFiles(folder);
            action();
            return Directory.GetFiles(folder).Except(before).Select(File.ReadAllText).ToArray();
        }
    }

    /// <summary>
    /// Gets pages and posts them back as a browser does: every field of the form, plus the ones given.
    /// </summary>
    public class Browser
    {
        /// <summary>
        /// Without automatic redirects a test can see a 302 and its Location. The cookie container
        /// keeps the session cookie, so a logon lasts across later posts.
        /// </summary>
        readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
        {
            BaseAddress = new Uri(Site.Address)
        };
        /// <summary>
        /// The url of the last Get. Every Post goes back to it, as a postback targets the page it
        /// came from, and Post never changes it.
        /// </summary>
        string url;
        public string Page;

        public string Get(string url)
        {
            this.url = url;
            return Page = http.GetStringAsync(url).Result;
        }

        public byte[] GetBytes(string url)
        {
            return http.GetByteArrayAsync(url).Result;
        }

        public HttpResponseMessage Post(Dictionary<string, string> fields)
        {
            // Starts from the fields of the current Page, so a Post after a Post sends the page
            // the previous post returned. The given fields then replace or add to these.
            Dictionary<string, string> form = Fields(Page);
            foreach (var field in fields)
                form[field.Key] = field.Value;
            // PostAsync does not throw on an error status. The response is returned as it came,
            // for tests to check.
            HttpResponseMessage response = http.PostAsync(url, new FormUrlEncodedContent(form)).Result;
            Page = response.Content.ReadAsStringAsync().Result;
            return response;
        }

        /// <summary>What a browser posts: hidden, text and checked inputs, selected options; nothing disabled.</summary>
        public static Dictionary<string, string> Fields(string page)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input [^>]*>"))
            {
                Dictionary<string, string> a = Attributes(input.Value);
                string type = a.ContainsKey("type") ? a["type"] : "text";
                // An input without a type counts as text. Checkboxes and radios count only when
                // checked. Submit and image buttons are never included, so tests name the button
                // they press themselves.
                if (a.ContainsKey("name") && !a.ContainsKey("disabled") && (type == "hidden" || type == "text" || type == "password" || a.ContainsKey("checked")))
                    fields[a["name"]] = a.ContainsKey("value") ? a["value"] : "";
            }
            foreach (Match select in Regex.Matches(page, "<select ([^>]*)>(.*?)</select>", RegexOptions.Singleline))
            {
                Dictionary<string, string> a = Attributes(select.Groups[1].Value);
                MatchCollection options = Regex.Matches(select.Groups[2].Value, "<option ([^>]*)>");
                // Takes the first option whose tag contains "selected", or else the first option,
                // as a browser submits a single-choice select with nothing selected. A select
                // without a name, or a chosen option without a value, throws KeyNotFoundException.
                Match chosen = options.Cast<Match>().FirstOrDefault(o => o.Value.Contains("selected")) ?? options.Cast<Match>().FirstOrDefault();
                if (!a.ContainsKey("disabled") && chosen != null)
                    fields[a["name"]] = Attributes(chosen.Value)["value"];
            }
            // The textarea's name must be in its opening tag. Its content is HTML-decoded, as a
            // browser would submit it.
            foreach (Match area in Regex.Matches(page, "<textarea [^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                fields[HttpUtility.HtmlDecode(area.Groups[1].Value)] = HttpUtility.HtmlDecode(area.Groups[2].Value);
            return fields;
        }

        static Dictionary<string, string> Attributes(string tag)
        {
            // Only name="value" pairs in double quotes are seen. Disabled and checked count only
            // in the disabled="disabled" form that ASP.NET writes. A tag repeating an attribute
            // name makes ToDictionary throw.
            return Regex.Matches(tag, "([\\w-]+)=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => HttpUtility.HtmlDecode(m.Groups[2].Value));
        }
    }
}
