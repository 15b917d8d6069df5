/*
 * Checks code that builds URLs from the server settings: the note-mail unread count request, the
 * link menu model, and the token-login URL for a company's site. With host context "/go", the
 * count request and the link thumbnails are expected under /go. The gate URL test clears the
 * context to show the path without it.
 */
using GroupOffice.Common;
using GroupOffice.LinkMenu.TransObject;
using GroupOffice.Main.Model;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.NoteMail.Worker;
using GroupOffice.Util;
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace GroupOffice.Tests
{
    /// <summary>
    /// Shares the collection with the other tests that repoint the settings at their own server, so
    /// none of them run in parallel.
    /// </summary>
    [Collection("server settings")]
    public class NoteMailLinkMenuTests : WithLocalServer
    {
        public NoteMailLinkMenuTests() : base("/go")
        {
        }


        [Fact]
        public void NoteMailWorkerReturnsServedUnreadCount()
        {
            // The count arrives as a string in data and is passed through unchanged.
            mServer.Reply = (req) => "{\"code\":\"200\",\"message\":\"OK\",\"data\":\"7\"}";
            NoteMailWorker worker = new NoteMailWorker();
            CommandResultTO result = Commands.Run(worker, worker.GetNoteMailCountCommand);

            // A single GET with no body to the context-prefixed newcount path.
            Assert.Equal("GET /go/api/notemail/newcount\n", mServer.Requests.Single().ToString());
            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal("7", ((NoteMailCountTO)result.obj).data);
        }

        [Fact]
        public void LoadLinkMenuNamesItemsForInstallLocaleWithLocationTypes()
        {
            // Three links: one with an English name, one with an empty English name, and one
            // executable; the location values differ in letter case.
            string links = "[{\"id\":1,\"koname\":\"메일\",\"enname\":\"Mail\",\"url\":\"/app/mail\",\"popupWidth\":800,\"popupHeight\":600,"
                + "\"location\":\"SELF\",\"systemLink\":\"true\",\"attach\":{\"id\":3,\"thumbSmall\":\"/thumb/3\"}},"
                + "{\"id\":2,\"koname\":\"그룹웨어\",\"enname\":\"\",\"url\":\"http://portal.test\",\"location\":\"new\",\"systemLink\":\"false\"},"
                + "{\"id\":3,\"koname\":\"메모장\",\"enname\":\"Notepad\",\"url\":\"notepad.exe\",\"location\":\"EXE\"}]";

            LinkMenuModel model = new LinkMenuModel();
            model.LoadLinkMenu(BaseTransObject.DeserializeJson<LinkMenuTO>("{\"code\":\"200\",\"data\":{\"installLocale\":\"en\",\"links\":" + links + "}}"));

            Assert.True(model.IsShow);
            Assert.False(model.IsLoadFail);
            // With installLocale "en" the English name is used, falling back to the Korean one
            // when it is empty (second item).
            Assert.Equal(new[] { "Mail", "그룹웨어", "Notepad" }, new[] { model.Items[0].AppName, model.Items[1].AppName, model.Items[2].AppName });
            // Lowercase "new" still maps to NEW.
            Assert.Equal(new[] { LinkLocationType.SELF, LinkLocationType.NEW, LinkLocationType.EXE },
                new[] { model.Items[0].LocationType, model.Items[1].LocationType, model.Items[2].LocationType });
            Assert.True(model.Items[0].IsSystemLink());
            Assert.False(model.Items[1].IsSystemLink());
            Assert.Equal(800, model.Items[0].PopupWidth);
            // The thumbnail path is joined to the server URL and the host context.
            Assert.Equal(mServer.Url + "/go/thumb/3", model.Items[0].ImageUrl);

            model.LoadLinkMenu(BaseTransObject.DeserializeJson<LinkMenuTO>("{\"code\":\"200\",\"data\":{\"installLocale\":\"ko\",\"links\":" + links + "}}"));
            // Loading again replaces the items instead of appending, and "ko" picks the Korean
            // names.
            Assert.Equal(3, model.Items.Count);
            Assert.Equal("메일", model.Items[0].AppName);

            model.LoadLinkMenu(BaseTransObject.DeserializeJson<LinkMenuTO>("{\"code\":\"200\",\"data\":{\"installLocale\":\"ko\",\"links\":[]}}"));
            // An empty link list hides the menu.
            Assert.False(model.IsShow);
        }

        [Fact]
        public void GOGateUrlIsTokenLoginOnCompanySiteWithAndWithoutContext()
        {
            ApplicationCommonData.data.IsHttps = false;
            ApplicationCommonData.data.GroupCompany.GetCompanyInfo("9").SiteUrl = "site.test";
            // The token is the GOSSOcookie value stored for the default server URL.
            ApplicationCommonData.data.CookieContainer.Add(new Uri(Common.Server.UrlManager.getDefaultServerURL()), new Cookie("GOSSOcookie", "tok1"));

            Assert.Equal("http://site.test/go/tokenlogin?returnUrl=/app/mail&token=tok1&companyId=9", ControlUtil.getGOGateURL("/app/mail", "9"));

            ApplicationConfigData.GetConfig().SetHostContext("");
            // Without a host context the /go segment disappears from the path.
            Assert.Equal("http://site.test/tokenlogin?returnUrl=/app/mail&token=tok1&companyId=9", ControlUtil.getGOGateURL("/app/mail", "9"));
        }
    }
}
