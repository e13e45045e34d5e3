// The site's MVC and handler parts on a copy on port 8252: HomeController's actions show their Razor views in the
// layout with the menu BaseController hands them, api/{controller} stays Web API's; ImageHandler.axd streams, with
// its type, the thumbnail a ThumbnailViewer (as the resource details control hosts it) puts in the cache.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class MvcSite : TestSite
    {
        public MvcSite() : base(8252, false) { }
    }

    public class MvcTests : IClassFixture<MvcSite>
    {
        private readonly MvcSite _site;

        public MvcTests(MvcSite site)
        {
            _site = site;
        }

        [Theory]
        [InlineData("Home/Index", "Index")]
        [InlineData("Home/About", "About")]
        [InlineData("Home/Contact", "Contact")]
        [InlineData("Home", "About")]
        public void HomeActionsShowTheirViewsInTheLayout(string path, string view)
        {
            Uri final;
            string page = _site.Get(path, out final);
            Assert.Equal("/" + path, final.AbsolutePath);
            Assert.Contains("<title>" + view + "</title>", page);
            Assert.Contains("<h2 id=\"view\">" + view + "</h2>", page);
            Assert.Matches("<ul id=\"menu\">\\s*</ul>", page);
        }

        [Fact]
        public void ApiRouteStaysWebApis()
        {
            Uri final;
            // The empty DefaultController has no action: Web API itself answers, not the MVC route.
            Assert.Contains("No action was found on the controller 'Default'", _site.Get("api/Default", out final));
        }

        [Fact]
        public void ImageHandlerStreamsTheCachedThumbnailWithItsType()
        {
            // A page holding a ThumbnailViewer bound to an image row, as Controls/ResourceDetails.ascx binds its resource's images.
            File.WriteAllText(Path.Combine(_site.SiteFolder, "ThumbnailHost.aspx"),
                "<%@ Page Language=\"C#\" %>\n<%@ Register TagPrefix=\"obbevo\" Namespace=\"Obbevo.Web.Controls\" Assembly=\"Obbevo.Web.Controls\" %>\n" +
                "<script runat=\"server\">\nprotected void Page_Load(object sender, EventArgs e) {\n" +
                "    var images = new System.Data.DataTable();\n" +
                "    images.Columns.Add(\"Id\", typeof(int)); images.Columns.Add(\"Description\"); images.Columns.Add(\"IsImage\", typeof(bool)); images.Columns.Add(\"BinaryData\", typeof(byte[]));\n" +
                "    images.Rows.Add(825201, \"Room photo\", true, Convert.FromBase64String(\"" + Png + "\"));\n" +
                "    Thumbs.ItemsDataSource = images; Thumbs.DataBind();\n}\n</script>\n" +
                "<html><body><form runat=\"server\"><obbevo:ThumbnailViewer ID=\"Thumbs\" runat=\"server\" ImagesClickable=\"false\" /></form></body></html>");
            Uri final;
            string page = _site.Get("ThumbnailHost.aspx", out final);
            string src = Regex.Match(page, "<img src=\"/(ImageHandler\\.axd\\?data=\\w+)\" alt=\"Room photo\"").Groups[1].Value;
            Assert.NotEmpty(src);

            var request = (HttpWebRequest)WebRequest.Create(_site.Url + src);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                Assert.Equal("image/jpeg", response.ContentType);
                // A JPEG (start-of-image marker), 50 by 50 pixels.
                byte[] jpeg = body.ToArray();
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
                using (var image = System.Drawing.Image.FromStream(new MemoryStream(jpeg)))
                    Assert.Equal(new System.Drawing.Size(50, 50), image.Size);
            }
        }

        // An 80x60 red PNG.
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAFAAAAA8CAIAAAB+RarbAAAAYklEQVR4nO3PMRHAQBDEsONPOsHw1RbWjAFY992l2h8AAwMDAwMDZ9ofAAMDAwMDA2faHwADAwMDAwNn2h8AAwMDAwMDZ9ofAAMDAwMDA2faHwADAwMDAwNn2h8AAwMDP/QDxjKuT98AffUAAAAASUVORK5CYII=";
    }
}
