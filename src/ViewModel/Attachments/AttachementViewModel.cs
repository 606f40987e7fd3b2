/*
 * Wraps one EntityAttachment so a list can bind a selection checkbox to it. IsSelected starts
 * false and raises changing and changed notifications only when its value actually changes.
 */
using sydeTro.RevitPlugin.MVVM;
using sydeTro.RevitPlugin.Model.Entities;

namespace sydeTro.RevitPlugin.ViewModel.Attachments
{
    class AttachementViewModel : Observable
    {

        public AttachementViewModel(EntityAttachment item)
        {
            attachment = item;
            isSelected = false;
        }

        //--------------------------------------------------
        bool isSelected;
        EntityAttachment attachment;

        //--------------------------------------------------
        public EntityAttachment Attachement => attachment;
        public bool IsSelected
        {
            get { return isSelected; }
            // Assigning the current value returns early, so no notification fires.
            set { if (isSelected == value) return; this.OnPropertyChanging(() => IsSelected); isSelected = value; this.OnPropertyChanged(() => IsSelected); }
        }
    }
}
