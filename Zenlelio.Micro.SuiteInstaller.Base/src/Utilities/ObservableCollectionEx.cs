/*
 * While SupressNotification is true, change events are swallowed and only remembered; turning it
 * off then raises one Reset event if anything was swallowed, so bindings reload the whole
 * collection once after a batch of edits.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Zenlelio.Micro.SuiteInstaller.Base.Utilities
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private bool notificationSupressed;
        private bool supressNotification;

        public bool SupressNotification
        {
            get => supressNotification;
            set
            {
                supressNotification = value;
                // Turning it off with no swallowed change raises nothing.
                if (!supressNotification && notificationSupressed)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    notificationSupressed = false;
                }
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (SupressNotification)
            {
                notificationSupressed = true;
                return;
            }

            base.OnCollectionChanged(e);
        }
    }
}
