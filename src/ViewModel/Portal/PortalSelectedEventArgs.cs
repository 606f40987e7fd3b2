/*
 * Carries one portal as event data, set by whoever raises the event.
 */
using sydeTro.RevitPlugin.Model.Portals;
using sydeTro.RevitPlugin.MVVM;
using System;
using System.Windows.Controls;

namespace sydeTro.RevitPlugin.ViewModel.Portal
{
    public class PortalSelectedEventArgs: EventArgs
    {
        public Model.Portals.Portal SelectedPortal { get; set; }
    }

}
