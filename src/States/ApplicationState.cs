/*
 * Holds the plug-in's session and drives its window flow: login, either automatic from stored
 * credentials or through a login window, then portal selection, then the main portal window.
 * ChangeState and OpenPlugin are the entry points, and OpenPlugin dispatches on the current state.
 * The handlers chain into each other directly or through event callbacks from the login and
 * portal-selection view models. The token, user, password and chosen portal are shared across
 * these steps, and services are resolved from the ServiceLocator on each use. Revit view changes
 * and application shutdown feed in through ViewChanged and ApplicationShutdown.
 */
using sydeTro.RevitPlugin.Model;
using sydeTro.RevitPlugin.Model.Configuration;
using sydeTro.RevitPlugin.Model.Configuration.Store;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.ViewModel;
using sydeTro.RevitPlugin.ViewModel.Login;
using sydeTro.RevitPlugin.ViewModel.Portal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;

namespace sydeTro.RevitPlugin.States
{
    internal class ApplicationState : IApplicationState
    {
        #region State

        /// <summary>
        /// Login is 1, so the enum's default value 0 has no name and would reach the throwing
        /// default branch of OpenPlugin; the constructor sets Login, so a new instance starts in a
        /// handled state.
        /// </summary>
        public enum ApplicationStateState
        {
            Login = 1,
            PortalSelect,
            PortalActive,
            PortalDownload,
            Closing
        }

        #endregion State

        #region Fields

        private string activeRevitDocument;
        private ApplicationStateState state;
        private AccessToken activeToken;
        private Portal activePortal;
        private string activeUser;
        private string activePassword;
        /// <summary>
        /// Starts empty and is replaced by the list from the last successful portal lookup.
        /// </summary>
        private List<Portal> availablePortals = new List<Portal>();

        #endregion Fields

        #region Constructors

        public ApplicationState()
        {
            State = ApplicationStateState.Login;
        }
        #endregion Constructors

        #region Properties

        public ApplicationStateState State
        {
            get => state;
            private set
            {
                if (state == value)
                    return;

                state = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// True only when the window controller reports no open window, so a caller can avoid
        /// stacking a second dialog.
        /// </summary>
        public bool CanOpenDialog()
        {
            return !ServiceLocator.Instance.Resolve<IWindowController>().HaveOpenWindow();
        }

        /// <summary>
        /// The parameter shadows the field; after the assignment both hold the same value.
        /// PortalDownload only records the state and opens nothing; ViewChanged reopens the main
        /// window once Revit switches to a different non-blank document.
        /// </summary>
        public void ChangeState(ApplicationStateState state)
        {
            State = state;
            if (state == ApplicationStateState.PortalDownload)
                return;

            OpenPlugin();
        }

        public void OpenPlugin()
        {
            // Switches on the field, so the branch depends on the state last set by ChangeState or
            // by one of the handlers.
            switch (state)
            {
                case ApplicationStateState.Login:
                    HandleAutoLogin();
                    break;

                case ApplicationStateState.PortalSelect:
                    HandlePortalSelect();
                    break;

                // Active, download and closing all go through HandleReopen, which rechecks the
                // token and resumes at the earliest step still missing.
                case ApplicationStateState.PortalActive:
                case ApplicationStateState.PortalDownload:
                case ApplicationStateState.Closing:
                    HandleReopen();
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Setting Closing first means the next OpenPlugin goes through HandleReopen instead of
        /// starting again from the automatic login.
        /// </summary>
        private void HandleForceClose()
        {
            State = ApplicationStateState.Closing;
            IWindowController controller = ServiceLocator.Instance.Resolve<IWindowController>();
            if (controller.HaveOpenWindow())
                controller.CloseWindow();
        }

        /// <summary>
        /// The token is probed by requesting the portal list. Any exception counts as invalid and
        /// clears the token, so later calls return false until a new login.
        /// </summary>
        public bool ValidateToken()
        {
            if (activeToken != null)
            {
                IPortalProvider provider = ServiceLocator.Instance.Resolve<IPortalProvider>();
                try
                {
                    provider.GetPortals(activeToken);
                    return true;
                }
                catch (Exception ex)
                {
                    activeToken = null;
                }
            }
            return false;
        }

        private void HandleReopen()
        {
            if (activeToken != null)
            {
                IPortalProvider provider = ServiceLocator.Instance.Resolve<IPortalProvider>();
                try
                {
                    provider.GetPortals(activeToken);
                }
                catch (Exception ex)
                {
                    activeToken = null;
                }
            }

            // Resume order: no valid token opens the login window, a token without a portal opens
            // portal selection, and both open the main window.
            if (activeToken == null)
            {
                HandleLogin();
            }
            else if (activePortal == null)
            {
                HandlePortalSelect();
            }
            else HandleOpenPortal();
        }

        private void HandleOpenPortal()
        {
            State = ApplicationStateState.PortalActive;
            IWindowController windowController = ServiceLocator.Instance.Resolve<IWindowController>();
            MainViewModel viewModel = new MainViewModel(activeToken, activePortal);
            windowController.OpenWindow(viewModel);
        }

        private void HandlePortalSelect()
        {
            State = ApplicationStateState.PortalSelect;
            IPortalProvider portalProvider = ServiceLocator.Instance.Resolve<IPortalProvider>();
            IWindowController windowController = ServiceLocator.Instance.Resolve<IWindowController>();
            try
            {
                // Replaces the cached list; its count decides the next step.
                availablePortals = portalProvider.GetPortals(activeToken);
                
                // Zero portals: show a message, forget the chosen portal and return to the login
                // window.
                if (availablePortals.Count() == 0)
                {
                    MessageBox.Show("pas de portails disponibles trouvés");

                    activePortal = null;
                    HandleLogin();
                    return;
                }
                else
                {
                    // Exactly one portal is chosen without asking, so a list of one opens the main
                    // window directly.
                    if (availablePortals.Count() == 1)
                    {
                        activePortal = availablePortals.First();
                        HandleOpenPortal();
                        return;
                    }
                    else
                    {
                        PortalSelectionViewmodel viewModel = new PortalSelectionViewmodel();
                        viewModel.SetAccessToken(activeToken);
                        // The callback stores the picked portal and opens the main window; it runs
                        // later, after this method has returned.
                        viewModel.PortalSelected += (s, e) =>
                        {
                            activePortal = e.SelectedPortal;
                            HandleOpenPortal();
                        };
                        windowController.OpenWindowSized(viewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the lookup or from opening a window shows an error, sets
                // Closing and closes any open window.
                MessageBox.Show("n'a pas réussi à récupérer les portails", "erreur portails", MessageBoxButton.OK);
                HandleForceClose();
                return;
            }
        }

        private void HandleAutoLogin()
        {
            State = ApplicationStateState.Login;
            IConfigurationStore configservice = ServiceLocator.Instance.Resolve<IConfigurationStore>();
            IPortalProvider portalProvider = ServiceLocator.Instance.Resolve<IPortalProvider>();
            IWindowController windowController = ServiceLocator.Instance.Resolve<IWindowController>();

            SydetroUserConfiguration config = configservice.GetConfiguration();

            // Automatic login runs only when both remember flags are set and both stored values
            // are non-blank. Otherwise, and on any result other than Created, control falls
            // through to the login window.
            if (config.MemorisePassword
                && config.MemoriseUsername 
                && !string.IsNullOrWhiteSpace(config.UserName) 
                && !string.IsNullOrWhiteSpace(config.Password))
            {
                var result = portalProvider.Login(config.UserName, config.Password, false);

                // BadRequest wipes the stored credentials, so the login window opens with empty
                // fields and the next start skips automatic login.
                if (result.Item1 == HttpStatusCode.BadRequest)
                {
                    config.UserName = string.Empty;
                    config.Password = string.Empty;
                    configservice.StoreConfiguration(config);
                }

                // Unauthorized clears the session but keeps the stored credentials for the login
                // window.
                if (result.Item1 == HttpStatusCode.Unauthorized)
                {
                    activeToken = null;
                    activePassword = string.Empty;
                    activeUser = string.Empty;
                }
                if (result.Item1 == HttpStatusCode.Created)
                {
                    activeToken = result.Item2;
                    activePassword = config.Password;
                    activeUser = config.UserName;
                    HandlePortalSelect();
                    return;
                }
            }
            HandleLogin();
            
        }

        /// <summary>
        /// Prefills the login window from the stored configuration; the outcome arrives through
        /// LoginAttempt, which can fire several times for one window.
        /// </summary>
        private void HandleLogin()
        {
            State = ApplicationStateState.Login;
            IConfigurationStore configservice = ServiceLocator.Instance.Resolve<IConfigurationStore>();
            IPortalProvider portalProvider = ServiceLocator.Instance.Resolve<IPortalProvider>();
            IWindowController windowController = ServiceLocator.Instance.Resolve<IWindowController>();

            SydetroUserConfiguration config = configservice.GetConfiguration();

            LoginViewModel loginvm = new LoginViewModel
            {
                UserName = config.UserName,
                Password = config.Password,
            };
            loginvm.LoginAttempt += (s, e) =>
            {
                if (e.Successful)
                {
                    // Only the values whose remember flag is set are overwritten before saving;
                    // the other stored value is kept as it was.
                    if (config.MemoriseUsername || config.MemorisePassword)
                    {
                        if (config.MemorisePassword)
                            config.Password = loginvm.Password;
                        if (config.MemoriseUsername)
                            config.UserName = loginvm.UserName;
                        
                        configservice.StoreConfiguration(config);
                    }

                    activeToken = e.Token;
                    activeUser = loginvm.UserName;
                    activePassword = loginvm.Password;
                    HandlePortalSelect();
                }
                else
                {
                    // TryCount counts failed attempts. The first and second show a message and
                    // leave the window open; the third (TryCount 3) clears the session and closes
                    // the window.
                    if (e.TryCount >= 3)
                    {
                        activeToken = null;
                        activePassword = string.Empty;
                        activeUser = string.Empty;
                        HandleForceClose();
                    }
                    else
                    {
                        MessageBox.Show("Nom d'utilisateur et / ou mot de passe incorrect", "mot de passe", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            };
            windowController.OpenWindowSized(loginvm);
        }

        #endregion Methods

        #region revit

        /// <summary>
        /// Equal paths return early, so repeated notifications for the same document do nothing;
        /// two nulls also count as equal.
        /// </summary>
        internal void ViewChanged(string pathName)
        {
            if (string.Equals(activeRevitDocument, pathName))
                return;
            activeRevitDocument = pathName;
            // A blank path closes the plug-in window. A new non-blank path reopens the main window
            // only while the state is PortalDownload.
            if (string.IsNullOrWhiteSpace(activeRevitDocument))
            {
                HandleForceClose();
            }
            else
            {
                if (state == ApplicationStateState.PortalDownload)
                {
                    HandleOpenPortal();
                }
            }
        }
        #endregion revit

        #region shutdown

        /// <summary>
        /// Logs out only when a session token exists; the state and fields are left unchanged.
        /// </summary>
        internal void ApplicationShutdown()
        {
            if (activeToken != null)
            {
                IPortalProvider portalProvider = ServiceLocator.Instance.Resolve<IPortalProvider>();
                portalProvider.Logout(activeToken);
            }
        }
        #endregion shutdown

        #region menu

        public string ActiveUser => activeUser;
        public string ActivePassword => activePassword;
        public IEnumerable<Portal> AvailablePortals => availablePortals;
        public AccessToken ActiveToken => activeToken;

        /// <summary>
        /// The token is copied and the fields cleared before the window closes, so the local
        /// session is gone even if logout fails. Any exception from closing or logout is caught and
        /// dropped.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                AccessToken token = activeToken;
                activeToken = null;
                activeUser = string.Empty;
                activePassword = string.Empty;
                HandleForceClose();
                if (token != null)
                {
                    IPortalProvider portalProvider = ServiceLocator.Instance.Resolve<IPortalProvider>();
                    portalProvider.Logout(token);
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion menu
    }

    internal class DocumentState
    {
        public DocumentState()
        {
        }
    }
}
