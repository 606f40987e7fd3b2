/*
 * Shows the plugin version, the current credentials and the available portals, and persists the
 * memorise options. The constructor reads the memorise flags from the configuration store, and the
 * username, password and portals from the application state. Changing either memorise flag writes
 * the configuration at once through SaveChanges. Disconnect blanks the remembered credentials
 * whose flag is set, then asks the application state to disconnect, swallowing any error.
 */
using sydeTro.RevitPlugin.Model.Configuration;
using sydeTro.RevitPlugin.Model.Configuration.Store;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.States;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace sydeTro.RevitPlugin.ViewModel.Settings
{
    class SettingsViewModel : ViewModelBase
    {
        private string username;
        private string password;
        private string versionNumber;
        private bool memoriseUsername;
        private bool memorisePassword;
        private RelayCommand commandHelp;

        public SettingsViewModel() : base("Configuration")
        {
            // Load version number.
            versionNumber = "sydeTro " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Load previous configuration
            var configurationStore = ServiceLocator.Instance
                .Resolve<IConfigurationStore>();
            // Only the two memorise flags are taken from the stored configuration; the credentials
            // shown come from the application state instead.
            var configuration = configurationStore
                .GetConfiguration();

            // Set auto connect options
            memorisePassword = configuration.MemorisePassword;
            memoriseUsername = configuration.MemoriseUsername;

            var applicationState = ServiceLocator.Instance
                .Resolve<IApplicationState>();

            // set user name and password to what is remembered
            username = applicationState.ActiveUser;
            password = applicationState.ActivePassword;

            // fill the portal collection
            this.availablePortals = applicationState.AvailablePortals.ToList();
        }
        /// <summary>
        /// The setter does not save anything; a changed username reaches the store only the next
        /// time a memorise flag is changed.
        /// </summary>
        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                if (string.Equals(this.username, value)) return;
                OnPropertyChanging(() => this.Username);
                this.username = value;
                OnPropertyChanged(() => this.Username);
            }
        }

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                if (string.Equals(this.password, value)) return;
                OnPropertyChanging(() => this.Password);
                this.password = value;
                OnPropertyChanged(() => this.Password);
            }
        }

        public bool MemoriseUsername
        {
            get
            {
                return memoriseUsername;
            }
            set
            {
                if (memoriseUsername == value) return;
                OnPropertyChanging(() => MemoriseUsername);
                this.memoriseUsername = value;
                // Stored before PropertyChanged is raised, so listeners run after the
                // configuration already holds the new flag.
                SaveChanges();
                OnPropertyChanged(() => MemoriseUsername);
            }
        }

        public bool MemorisePassword
        {
            get
            {
                return memorisePassword;
            }
            set
            {
                if (memorisePassword == value) return;
                OnPropertyChanging(() => MemorisePassword);
                this.memorisePassword = value;
                SaveChanges();
                OnPropertyChanged(() => MemorisePassword);
            }
        }

        /// <summary>
        /// This method stores the memorise options in the configuration store,
        /// together with the username and password when they are to be memorised.
        /// </summary>        
        private void SaveChanges()
        {
            var configurationStore = ServiceLocator.Instance.Resolve<IConfigurationStore>();
            // The configuration is fetched from the store on each save rather than kept from the
            // constructor.
            var configuration = configurationStore.GetConfiguration();

            configuration.MemorisePassword = memorisePassword;
            configuration.MemoriseUsername = memoriseUsername;
            // With MemoriseUsername true and MemorisePassword false, the store receives the
            // current username and an empty password.
            configuration.UserName = memoriseUsername ? username : string.Empty;
            configuration.Password = memorisePassword ? password : string.Empty;

            configurationStore.StoreConfiguration(configuration);
        }

        public string ApplicationVersion { get { return this.versionNumber; } }

        /// <summary>
        /// Exposed as IReadOnlyCollection, which offers no add or remove members to bindings.
        /// </summary>
        public IReadOnlyCollection<Model.Portals.Portal> AvailablePortals { get { return availablePortals; } }

        private List<Model.Portals.Portal> availablePortals;

        private RelayCommand commandDisconnect;
        public ICommand CommandDisconnect
        {
            get
            {
                return this.commandDisconnect ?? (this.commandDisconnect = new RelayCommand(
                  X => Disconnect(),
                  X => true));
            }
        }

        private void Disconnect()
        {
            try
            {
                // The store is written only when a flag is set; with both flags false, the
                // configuration is left untouched.
                if (this.memorisePassword || this.memoriseUsername)
                {
                    //clearing the memorised username and password in the configuration store if set
                    var configurationStore = ServiceLocator.Instance.Resolve<IConfigurationStore>();
                    var configuration = configurationStore.GetConfiguration();
                    // Only the credentials are blanked; the memorise flags stay as they were in
                    // the store.
                    if (memoriseUsername) configuration.UserName = string.Empty;
                    if (memorisePassword) configuration.Password = string.Empty;
                    configurationStore.StoreConfiguration(configuration);
                }

                //Disconnect from the Portal.
                ServiceLocator.Instance.Resolve<IApplicationState>().Disconnect();
            }
            catch (Exception)
            {
                //Error, but carry on.
            }
        }

        public ICommand CommandHelp
        {
            get
            {
                return this.commandHelp ?? (
                    this.commandHelp = new RelayCommand(
                        X => Help(),
                        X => true));
            }
        }

        private void Help()
        {
            System.Windows.MessageBox.Show("Aide TBD");
        }
    }
}
