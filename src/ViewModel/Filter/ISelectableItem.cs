/*
 * Items raise property-change notifications and carry a settable IsSelected flag, while containers
 * expose their items and accept a set of items to ensure selection.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace sydeTro.RevitPlugin.ViewModel.Filter
{
    internal interface ISelectableItem : INotifyPropertyChanged
    {
        bool IsSelected { get; set; }
    }

    internal interface ISelectableItemContainer
    {
        IEnumerable<ISelectableItem> SelectableItems { get; }
        void EnsureSelection(IEnumerable<ISelectableItem> items);
    }
}
