/*
 * A bindable menu node whose setters store a new value and raise PropertyChanged only when it
 * differs, so bound views refresh without redundant notifications. SubItems nests further
 * SdmtMenuItem objects into a tree. That collection is created lazily on first read, and every
 * notification goes through one private helper.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace Sdmt
{
    // create the class that implement the INotifyPropertyChanged interface:
    public class SdmtMenuItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Items start enabled; isSeparator defaults to false.
        /// </summary>
        private bool isEnabled = true;
        private bool isSeparator;
        private String text;
        private String value;
        private ObservableCollection<SdmtMenuItem> subItems;
        // Implements the PropertyChanged (INotifyPropertyChanged) so we can do the data binding:
        public event PropertyChangedEventHandler PropertyChanged;
        public Boolean IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnNotifyPropertyChanged("IsEnabled");
                }

            }
        }
        public Boolean IsSeparator
        {
            get
            {
                return isSeparator;
            }
            set
            {
                if (isSeparator != value)
                {
                    isSeparator = value;
                    OnNotifyPropertyChanged("IsSeparator");
                }

            }
        }
        public String Text
        {
            get
            {
                return text;
            }
            set
            {
                // String != compares by value, so assigning an equal string raises no event.
                if (text != value)
                {
                    text = value;
                    OnNotifyPropertyChanged("Text");
                }

            }

        }
        public String Value
        {
            get
            {
                return value;
            }
            set
            {
                // this.value names the field, because the setter's value parameter hides it.
                if (this.value != value)
                {
                    this.value = value;
                    OnNotifyPropertyChanged("Value");
                }

            }
        }
        public ObservableCollection<SdmtMenuItem> SubItems
        {
            get
            {
                // Reading SubItems never returns null: an empty collection is created and kept,
                // without raising a SubItems change.
                if (subItems == null)
                {
                    subItems = new ObservableCollection<SdmtMenuItem>();
                }
                return subItems;

            }
            set
            {
                // This is a reference comparison, so a different collection holding the same items
                // still notifies. A null assignment is stored, and the next read replaces it with
                // a new empty collection.
                if (subItems != value)
                {
                    subItems = value;
                    OnNotifyPropertyChanged("SubItems");
                }
            }
        }
        private void OnNotifyPropertyChanged(String propertyName)
        {
            // Skips raising when nothing has subscribed, since invoking a null event would throw
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this , new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
