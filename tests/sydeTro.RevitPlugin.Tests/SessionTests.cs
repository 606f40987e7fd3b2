/*
 * Exercises the session flow through Host: the ribbon command that opens the login window, the
 * login form and its attempt count, OpenPlugin's handling of remembered credentials that the
 * portal refuses, portal selection, logout, the settings that write to ConfigurationStore, and
 * closing the window when the active document changes. The store field and other
 * ConfigurationStore instances read and write the same file under the user's application data
 * folder, so each test stores the configuration it needs before acting. Tests set
 * host.Windows.IsOpen by hand to put the window in the state a step expects.
 */
using System;
using System.Linq;
using System.Net;
using sydeTro.RevitPlugin.Model.Configuration;
using sydeTro.RevitPlugin.Model.Configuration.Store;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.Ribbon;
using sydeTro.RevitPlugin.ViewModel.Login;
using sydeTro.RevitPlugin.ViewModel.Portal;
using sydeTro.RevitPlugin.ViewModel.Settings;
using Xunit;

namespace sydeTro.RevitPlugin.Tests
{
    /// <summary>
    /// Opening the plug-in, signing in, choosing a portal, the settings,
    /// following the active document; against the portal stand-in.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test starts with its
        /// own Host and store.
        /// </summary>
        private readonly Host host = new Host();
        private readonly ConfigurationStore store = new ConfigurationStore();

        /// <summary>
        /// Builds a configuration that remembers both the user name and the password.
        /// </summary>
        private static SydetroUserConfiguration Remembered(string user, string password) =>
            new SydetroUserConfiguration { UserName = user, Password = password, MemoriseUsername = true, MemorisePassword = true };

        [Fact]
        public void RibbonButtonOpensTheLoginFormOnce()
        {
            // The stored user name is what the login form shows first.
            store.StoreConfiguration(new SydetroUserConfiguration { UserName = "marie" });
            string message = null;

            new OpenPluginCommand().Execute(new Autodesk.Revit.UI.ExternalCommandData(host.App), ref message, null);
            Assert.False(host.State.CanOpenDialog());
            // After the first Execute, CanOpenDialog is false, so this second call opens no new
            // window.
            new OpenPluginCommand().Execute(new Autodesk.Revit.UI.ExternalCommandData(host.App), ref message, null);

            // Assert.Single shows that only one window opened, and that its view model is the
            // login form.
            var login = Assert.IsType<LoginViewModel>(Assert.Single(host.Windows.Opened));
            Assert.Equal("marie", login.UserName);
        }

        [Fact]
        public void LoginFormReportsEachAttempt()
        {
            var login = new LoginViewModel { UserName = "marie" };
            LoginAttemptEventArgs last = null;
            login.LoginAttempt += (s, e) => last = e;

            // With a user name but no password, the login command cannot run.
            Assert.False(login.CommandLogin.CanExecute(null));
            login.Password = "faux";
            login.CommandLogin.Execute(null);
            // A wrong password is reported as a failed attempt.
            Assert.False(last.Successful);
            login.Password = "beton2024";
            login.CommandLogin.Execute(null);

            Assert.True(last.Successful);
            // A successful attempt carries a non-empty token.
            Assert.False(string.IsNullOrEmpty(last.Token.Token));
            Assert.Equal(1, last.TryCount);
            Assert.Equal(2, login.TryCount);
        }

        [Fact]
        public void RefusedRememberedCredentialsAreWipedOnlyOnBadRequest()
        {
            // An unknown user is refused, and OpenPlugin clears the remembered user name to an
            // empty string.
            store.StoreConfiguration(Remembered("inconnu", "x"));
            host.State.OpenPlugin();
            Assert.Equal("", store.GetConfiguration().UserName);

            // Marking the window closed lets OpenPlugin open the login form again.
            host.Windows.IsOpen = false;
            // A known user with a wrong password is refused too, but this time the stored password
            // stays as it was.
            store.StoreConfiguration(Remembered("marie", "faux"));
            host.State.OpenPlugin();
            Assert.Equal("faux", store.GetConfiguration().Password);

            // Both refusals end on the login form, and no token is kept.
            Assert.Equal(2, host.Windows.Opened.OfType<LoginViewModel>().Count());
            Assert.Null(host.State.ActiveToken);
        }

        [Fact]
        public void PortalSelectionListsThePortalsByIdAndReportsTheChoice()
        {
            // Login returns a status code and the token.
            var token = host.Portals.Login("paul", "porte2024", true).Item2;
            var selection = new PortalSelectionViewmodel();
            Model.Portals.Portal chosen = null;
            selection.PortalSelected += (s, e) => chosen = e.SelectedPortal;

            selection.SetAccessToken(token);
            // Chooses the second listed portal by its index in AvailablePortals.
            selection.CommandSelectPortal.Execute(selection.AvailablePortals[1]);

            // Portals are listed by ID in ascending order, 1 then 2.
            Assert.Equal(new[] { 1, 2 }, selection.AvailablePortals.Select(X => X.ID));
            Assert.Equal("Menuiserie et locaux", chosen.Name);
            Assert.StartsWith(Host.BaseUrl, chosen.Url);
        }

        [Fact]
        public void LoggedOutTokenIsRefused()
        {
            var login = host.Portals.Login("marie", "beton2024", true);
            // A successful login answers 201 Created.
            Assert.Equal(HttpStatusCode.Created, login.Item1);
            Assert.Single(host.Portals.GetPortals(login.Item2));

            host.Portals.Logout(login.Item2);

            // After logout, the portal rejects the token, which surfaces as a WebException.
            Assert.Throws<WebException>(() => host.Portals.GetPortals(login.Item2));
        }

        [Fact]
        public void SettingsRememberTheUserNameAndDisconnectClearsIt()
        {
            store.StoreConfiguration(new SydetroUserConfiguration());
            var settings = new SettingsViewModel { Username = "marie", Password = "beton2024" };

            // Each memorise flag writes to the store at once: when on, the user name is saved, and
            // when off, it becomes an empty string.
            settings.MemoriseUsername = true;
            Assert.Equal("marie", store.GetConfiguration().UserName);
            settings.MemoriseUsername = false;
            Assert.Equal("", store.GetConfiguration().UserName);
            settings.MemorisePassword = true;
            Assert.Equal("beton2024", store.GetConfiguration().Password);

            host.Windows.IsOpen = true;
            // Disconnecting clears the stored password and closes the open window.
            settings.CommandDisconnect.Execute(null);

            Assert.Equal("", store.GetConfiguration().Password);
            Assert.False(host.Windows.IsOpen);
        }

        [Fact]
        public void ConfigurationStoreKeepsWhatItStoresAndDefaultsWithoutFile()
        {
            store.StoreConfiguration(Remembered("paul", "porte2024"));
            // A fresh store reads back what the field's store wrote, so the values must have gone
            // through the file.
            var kept = new ConfigurationStore().GetConfiguration();
            var file = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\sydeTro\\auth";
            Assert.Equal("paul", kept.UserName);
            Assert.Equal("porte2024", kept.Password);
            // The file does not hold the password as plain text.
            Assert.DoesNotContain("porte2024", System.IO.File.ReadAllText(file));
            Assert.True(kept.MemorisePassword);

            System.IO.File.Delete(file);

            // Without the file, GetConfiguration falls back to defaults with a null user name.
            Assert.Null(store.GetConfiguration().UserName);
        }

        [Fact]
        public void BlankDocumentPathClosesTheWindowOnce()
        {
            host.Windows.IsOpen = true;
            // A blank document path closes the open window.
            host.State.ViewChanged("");
            host.Windows.IsOpen = true;
            // The same blank path a second time leaves the reopened window open, so only one close
            // is counted.
            host.State.ViewChanged("");

            Assert.Equal(1, host.Windows.Closed);
            Assert.True(host.Windows.IsOpen);
        }
    }
}
