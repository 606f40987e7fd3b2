/*
 * Holds the credentials typed into the login view and runs a login attempt against the resolved
 * IPortalProvider. It reports each outcome through the LoginAttempt event, then increments
 * TryCount. A status of Created counts as success and stores the returned token in
 * UsedAccessToken. Any exception thrown by the provider is reported as a failure with no token.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Windows.Input;
using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.Model.Portals;

namespace sydeTro.RevitPlugin.ViewModel.Login
{
  class LoginAttemptEventArgs : EventArgs
  {
    public bool        Successful { get; set; }
    public AccessToken Token      { get; set; }
    public string      Username   { get; set; }
    public int         TryCount   { get; set; }
  }

  internal class LoginViewModel : ViewModelBase
  {
    private string username;
    private string password;
    private AccessToken accessToken;

    internal event EventHandler<LoginAttemptEventArgs> LoginAttempt;
    public LoginViewModel() : base("login")
    {

    }

    #region ViewProperties

      public string UserName
      {
        get => username;
        set
        {
          if( string.Equals(username, value) ) return;
          this.OnPropertyChanging(() => UserName);
          username = value;
          this.OnPropertyChanged(() => UserName);
        }
    }

      public string Password
      {
        get => password;
        set
        {
          if( string.Equals(password, value) ) return;
          this.OnPropertyChanging(() => Password);
          password = value;
          this.OnPropertyChanged(() => Password);
        }
    }

    internal AccessToken UsedAccessToken { get; set; }

    private int tryCount = 0;
    public  int TryCount
    {
      get => tryCount;
      private set
      {
        if( tryCount == value ) return;
        this.OnPropertyChanging(() => TryCount);
        tryCount = value;
        this.OnPropertyChanged(() => TryCount);
      }
    }
    #endregion

    #region Commands

    protected internal virtual void OnLoginAttempt(bool success, AccessToken token)
    {
      LoginAttempt?.Invoke(this, new LoginAttemptEventArgs()
                                 {
                                   Successful = success,
                                   Token = token,
                                   Username = username,
                                   TryCount = tryCount
                                 });
    }
    private RelayCommand commandLogin;
    public  ICommand     CommandLogin
    {
      get
      {
        // The command is created on first access and reused afterwards. Its CanExecute requires
        // both fields to be non-blank.
        return commandLogin ?? (commandLogin = new RelayCommand(X => Login(X), X => CanLogin(X)));
      }
    }

    private bool CanLogin(object x)
    {
      // Whitespace-only input counts as blank. For example, user "a" with password "  " cannot log
      // in.
      return !string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password);
    }

    private void Login(object x)
    {
      var portalProvider = ServiceLocator.Instance.Resolve<IPortalProvider>();
        try
        {
          // Item1 is the HTTP status and Item2 the token, as used below.
          var data = portalProvider.Login(username, password, true);
          if( data.Item1 == HttpStatusCode.Created )
          {
            UsedAccessToken                    = data.Item2;
          }

          
          // On a status other than Created, UsedAccessToken is left as it was, so the event
          // carries any token stored by an earlier successful attempt.
          OnLoginAttempt(data.Item1 == HttpStatusCode.Created, UsedAccessToken);
        } 
        catch (Exception) 
        {
          OnLoginAttempt(false,  null);
        }

      // The count is raised after the event fires, so the first attempt reports TryCount 0 to its
      // handlers.
      TryCount += 1;
    }
    #endregion
  }
}
