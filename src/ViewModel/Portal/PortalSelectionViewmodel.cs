/*
 * Lists the portals available for an access token and lets the user pick one. SetAccessToken
 * refills the list from IPortalProvider, sorted by ID, after clearing any selection. The select
 * command raises PortalSelected with the portal passed as its parameter, which need not equal
 * SelectedPortal.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.View.Portal;

namespace sydeTro.RevitPlugin.ViewModel.Portal
{
  internal class PortalSelectionViewmodel : ViewModelBase
  {
    private ObservableCollection<Model.Portals.Portal> availablePortals;
    private AccessToken                                currentAccessToken;
    public PortalSelectionViewmodel() : base("Sélection de portails")
    {
      availablePortals = new ObservableCollection<Model.Portals.Portal>();
      selectedPortal   = null;
    }

    #region ViewProperties

    private ReadOnlyObservableCollection<Model.Portals.Portal> roAvailablePortals = null;

    private Model.Portals.Portal selectedPortal = null;
    public  ReadOnlyObservableCollection<Model.Portals.Portal> AvailablePortals
    {
      get
      {
        // The wrapper is created lazily over the same collection, so later refills show through it
        // without replacing the instance.
        return roAvailablePortals ?? ( roAvailablePortals = new ReadOnlyObservableCollection<Model.Portals.Portal>(
                                         availablePortals) );
      }
    }

    public Model.Portals.Portal SelectedPortal
    {
      get => selectedPortal;
      set
      {
        // The comparison is by reference, so an equal but distinct Portal object still counts as a
        // change.
        if( ReferenceEquals(selectedPortal,  value) ) return;
        this.OnPropertyChanging(() => SelectedPortal);
        selectedPortal = value;
        this.OnPropertyChanged(() => SelectedPortal);
      }
    }

    #endregion

    #region Public methods

    internal void SetAccessToken(AccessToken token)
    {
      // The selection is cleared before the list is emptied, so the view never holds a selection
      // that is missing from the list.
      SelectedPortal = null;
      var portals = ServiceLocator.Instance.Resolve<IPortalProvider>().GetPortals(token);

      availablePortals.Clear();
      // Portals are sorted by ID and added one by one, which raises one collection change
      // notification per item.
      portals.OrderBy(X => X.ID).ToList().ForEach(X => availablePortals.Add(X));
    }

    #endregion

    #region Commands

    private RelayCommand commandSelectPortal;
    public  ICommand     CommandSelectPortal
    {
      get
      {
        return commandSelectPortal ?? (commandSelectPortal = new RelayCommand(X => SelectPortal(X), X => CanSelectPortal(X)));
      }
    }

    private bool CanSelectPortal(object x)
    {
      // This also gates execution: a null or non-Portal parameter disables the command.
      return x is Model.Portals.Portal;
    }

    private void SelectPortal(object x)
    {
      var portal = x as Model.Portals.Portal;
      if( portal == null ) return;
      OnPortalSelected(portal);
    }

    #endregion

    #region Events

    public event EventHandler<PortalSelectedEventArgs> PortalSelected;

    protected internal virtual void OnPortalSelected(Model.Portals.Portal selectedPortal)
    {
      PortalSelected?.Invoke(this, new PortalSelectedEventArgs {SelectedPortal = selectedPortal});
    }

    #endregion


  }
}
