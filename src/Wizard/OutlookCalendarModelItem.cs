/*
 * Pairs a calendar folder with a checked flag so a bound view can show and toggle it, raising
 * PropertyChanged with the property name only when a setter receives a different value.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private OutlookCalendarFolder _outlookCalendarFolder;

        /// <summary>
        /// Starts with an empty handler, so OnPropertyChanged can raise the event without a null
        /// check even before anyone subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, d) => { };

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Returning early on an equal value keeps bindings from receiving notifications
                // for redundant sets.
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return _outlookCalendarFolder; }
            set
            {
                if (_outlookCalendarFolder == value)
                {
                    return;
                }

                _outlookCalendarFolder = value;
                OnPropertyChanged("OutlookCalendarFolder");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
