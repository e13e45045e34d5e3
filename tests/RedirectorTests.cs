// The two redirectors on a licensed copy (port 8120): ChangeCulture.aspx keeps the culture for the session and goes
// to Default.aspx, which then shows its web text in that culture (a culture and text the test stores); ChangeDb.aspx
// switches the session to the database dbc/dbs/dbn name (the same one here, an unknown one fails) and follows
// toPage on this host only.
using System;
using System.Net;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// Holds one TestSite for the whole test class: xUnit builds this fixture once, hands it to
    /// every RedirectorTests instance and calls Dispose after the class's last test.
    /// </summary>
    public class RedirectorSite : IDisposable
    {
        /// <summary>
        /// Created with the fixture; Dispose below releases it, and the tests reach it only through
        /// this field.
        /// </summary>
        public readonly TestSite Site = new TestSite(8120, true);

        public void Dispose()
        {
            Site.Dispose();
        }
    }

    /// <summary>
    /// IClassFixture lets both tests share one site and its server state, so each test sets up and
    /// removes its own rows.
    /// </summary>
    public class RedirectorTests : IClassFixture<RedirectorSite>
    {
        private const string Text = "Willkommen 9120";
        private readonly TestSite _site;

        public RedirectorTests(RedirectorSite site)
        {
            _site = site.Site;
        }

        [Fact]
        public void ChangeCultureShowsTheNextPageInThatCulture()
        {
            // Deleting first clears rows that a run stopped before its finally may have left. Web
            // text rows refer to the culture by TranslationID, so they go before it.
            Run("DELETE FROM tblWebText WHERE TranslationID = 9120; DELETE FROM tblCulture WHERE ID = 9120");
            Run("INSERT INTO tblCulture (ID, Culture, Description) VALUES (9120, 'de-de', 'Redirector Test'); " +
                "INSERT INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES ('vemsSignInText', 0, 0, 9120, 'Redirector Test', @Text)");
            try
            {
                Uri final;
                // One container carries the session cookie across requests, so the culture chosen
                // below is seen by the later fetches that pass it.
                var cookies = new CookieContainer();
                // Baseline: before any change, this session's Default.aspx doesn't show the stored
                // text.
                Assert.DoesNotContain(Text, _site.Get("Default.aspx", out final, cookies));
                // The query asks for de-DE while the row holds de-de, and the test still expects
                // the stored text.
                string page = _site.Get("ChangeCulture.aspx?culture=de-DE", out final, cookies);
                // final is the address reached after redirects, so this shows the redirector ended
                // on Default.aspx.
                Assert.Equal("/Default.aspx", final.AbsolutePath);
                Assert.Contains(Text, page);
                // Without cookies this is a new session, which must not show the text: the culture
                // is held per session.
                Assert.DoesNotContain(Text, _site.Get("Default.aspx", out final));
                // With no culture parameter, the page reached on the same session doesn't show the
                // stored text.
                Assert.DoesNotContain(Text, _site.Get("ChangeCulture.aspx", out final, cookies));
            }
            finally
            {
                Run("DELETE FROM tblWebText WHERE TranslationID = 9120; DELETE FROM tblCulture WHERE ID = 9120");
            }
        }

        [Fact]
        public void ChangeDbSwitchesTheSessionsDatabaseAndFollowsToPageOnThisHostOnly()
        {
            // Shared prefix for each switch: dbc, dbs and dbn name the database the site already
            // uses; each call appends its own toPage.
            const string Dbo = "ChangeDb.aspx?dbc=obbevoConnection&dbs=127.0.0.1&dbn=dbo&toPage=";
            Uri final;
            var cookies = new CookieContainer();
            string page = _site.Get(Dbo + "About.aspx", out final, cookies);
            Assert.Equal("/About.aspx", final.AbsolutePath);
            Assert.Contains("<span id=\"ctl00_pc_ConnectionSuccess\">Yes</span>", page);
            // An absolute toPage is escaped so its colon and slashes stay inside the parameter; it
            // names this site and is followed.
            _site.Get(Dbo + Uri.EscapeDataString(_site.Url + "About.aspx"), out final, cookies);
            Assert.Equal("/About.aspx", final.AbsolutePath);
            // The same absolute form naming another host isn't followed: the request ends on this
            // site's Default.aspx.
            _site.Get(Dbo + Uri.EscapeDataString("http://elsewhere.example.org/About.aspx"), out final, cookies);
            Assert.Equal(_site.Url + "Default.aspx", final.AbsoluteUri);

            // A fresh container starts a new session, so the successful switches above play no
            // part in this one.
            _site.Get("ChangeDb.aspx?dbc=obbevoConnection&dbs=127.0.0.1&dbn=nosuchdb&toPage=About.aspx", out final, new CookieContainer());
            Assert.Equal("/Error.aspx", final.AbsolutePath);
            Assert.Contains("to database 'nosuchdb'", _site.LoggedErrors);
        }

        private static void Run(string sql)
        {
            TestData.Execute(sql, "Text", Text);
        }
    }
}
