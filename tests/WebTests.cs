using RALDAVEL.Library.Modules.Web;
using Xunit;

namespace telriNo.Tests
{
    /// <summary>
    /// timeWeb access data (004 Modules/Web): WebSettings keeps ServiceUrl, Base, FirstUser and Password
    /// in a SettingContainer stored as one string in tbl_settings. The posting itself is tested in
    /// TR4LLibraryTests (SyncController); WebController reaches it only through the database.
    /// </summary>
    public class WebTests
    {
        [Fact]
        public void SettingContainer_StringRoundTrip_KeepsTheAccessData()
        {
            var container = new SettingContainer();
            container["ServiceUrl"] = "https://service.example/timeweb/web";
            container["Base"] = "basis01";
            container["FirstUser"] = "chef";
            container["Password"] = "x<&\"'>y";
            container["Password"] = "p<&\"'>ä";

            var loaded = SettingContainer.FromString(container.ToString());

            Assert.Equal(new[] { "https://service.example/timeweb/web", "basis01", "chef", "p<&\"'>ä" },
                new[] { loaded["ServiceUrl"], loaded["Base"], loaded["FirstUser"], loaded["Password"] });
            Assert.Equal(4, loaded.Settings.Count);
            // A name never set reads as null, so WebSettings falls back to its defaults.
            Assert.Null(loaded["Unknown"]);
        }
    }
}
