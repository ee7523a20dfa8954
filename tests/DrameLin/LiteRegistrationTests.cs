/*
 * Tests LiteRegistrationManager against a WebServicesStub, against a local port where nothing
 * listens and on email validation alone, and checks that the user info file round-trips. Each test
 * owns a temp folder. Manager gives every manager its own settings store there and loads the
 * shipped English texts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AbLiteRegistration;
using Xunit;
using ZenviRio;
using ZenviRio.Managers;
using Flex = AbFlexTrans.AbFlexTrans;

namespace Security.Tests.DrameLin
{
    public class LiteRegistrationTests : IDisposable
    {
        private const string Email = "user@example.com";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "LiteRegistrationTests-" + Guid.NewGuid());

        public LiteRegistrationTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A manager with a fresh settings store pointed at the service, speaking the shipped English texts.
        /// </summary>
        private LiteRegistrationManager Manager(string serviceUrl, out SettingsKeeper keeper)
        {
            // A GUID-named store for each manager keeps tests from sharing registration state.
            keeper = new SettingsKeeper(ManagerType.FileManager, "App", dir + "/" + Guid.NewGuid());
            keeper.SetEntry(LiteRegistrationManager.SETTINGS_SERVICE_URL_KEY, serviceUrl);
            // Read from the lang folder beside the test binaries; it supplies texts such as the
            // email feedback checked below.
            var lang = Flex.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang", "AbCore.DrameLin.en.lang"));
            return new LiteRegistrationManager(lang, keeper, "affiliate", "Security");
        }

        [Fact]
        public void RefusingServiceRegistersNothing()
        {
            // The stub is expected to refuse these calls: every registration check, the newsletter
            // check and Register report false, and the activation request gives INVALID_REQUEST.
            var port = LocalServer.FreePort();
            using (new WebServicesStub.WebServicesStub(port))
            {
                SettingsKeeper keeper;
                var lrm = Manager("http://127.0.0.1:" + port + "/registration/", out keeper);
                Assert.False(lrm.IsRegistered(true, Email, true));
                Assert.False(lrm.IsRegisteredInNewsletter(Email));
                Assert.False(lrm.CallCheckRegPhp(Email, "Security"));
                Assert.False(lrm.Register("any code"));
                Assert.Equal(RegistrationCodeQualifier.INVALID_REQUEST, lrm.RequestRegistrationEmailWithActivationLink(new AbUserInfo { email = Email }, null));

                // only the state a registration writes counts, not any other value under its key
                keeper.SetEntry("abcore.literegistration.performed", "true");
                Assert.False(lrm.IsRegistered(false, null, false));
                // Only after DoRegisterInSettingsKeeper does the check with false arguments and no
                // email report registered.
                lrm.DoRegisterInSettingsKeeper();
                Assert.True(lrm.IsRegistered(false, null, false));
            }
        }

        [Fact]
        public void UnreachableServiceMeansNoInternetAccess()
        {
            SettingsKeeper keeper;
            // FreePort releases the port it found, so nothing listens there. The failed connection
            // is expected to read as NO_INTERNET_ACCESS rather than INVALID_REQUEST.
            var lrm = Manager("http://127.0.0.1:" + LocalServer.FreePort() + "/registration/", out keeper);
            Assert.Equal(RegistrationCodeQualifier.NO_INTERNET_ACCESS, lrm.RequestRegistrationEmailWithActivationLink(new AbUserInfo { email = Email }, null));
            Assert.False(lrm.IsRegistered(true, Email, true));
            Assert.False(lrm.Register("any code"));
        }

        [Fact]
        public void MalformedEmailGetsFeedback()
        {
            SettingsKeeper keeper;
            var lrm = Manager(LiteRegistrationManager.DEFAULT_SERVICE_URL, out keeper);
            // An empty string means the address passed. A text without @ gets the English message,
            // and empty input gets some message.
            Assert.Equal("", lrm.EmailInvalidFeedback(Email));
            Assert.Equal("Please enter a valid email address.", lrm.EmailInvalidFeedback("user.example.com"));
            Assert.NotEmpty(lrm.EmailInvalidFeedback(""));
        }

        [Fact]
        public void UserInfoFileIsWrittenAndReadBack()
        {
            var user = new AbUserInfo { abid = "42", email = Email, firstName = "Ada", lastName = "Lovelace" };
            // Writes with false, then reads back from the same folder with null and true; all four
            // fields must survive.
            UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(user, false, dir);
            var back = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(null, true, dir);
            Assert.Equal(new[] { "42", Email, "Ada", "Lovelace" }, new[] { back.abid, back.email, back.firstName, back.lastName });
        }
    }
}
