/*
 * Holds an email, a note and a Rates value for data binding. Each setter stores a new value and
 * raises PropertyChanged with that property's name, but returns without notifying when the value
 * equals the stored one.
 */
using System;
using System.ComponentModel;
using CarRadar.Api.Model;
using Xamarin.Essentials;
using Prism.Navigation;
using Prism.Services;
using Microsoft.AppCenter.Analytics;
namespace CarRadar.ViewModels
{
    public class ContactsInfo : INotifyPropertyChanged
    {
        string email;
        string note;
        Rates rate;

        public string Email
        {
            get { return email; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "A" to "a" raises the event,
                // while assigning null over null does not.
                if (String.Equals(email, value, StringComparison.Ordinal))
                    return;

                email = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Email)));
            }
        }
        public string Note
        {
            get { return note; }
            set
            {
                if (String.Equals(note, value, StringComparison.Ordinal))
                    return;
                note = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Note)));
            }
        }

        public Rates Rate
        {
            get { return rate; }
            set
            {
                // Assigning the current rate returns early, so bindings get no redundant
                // notification.
                if (rate == value)
                    return;
                rate = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Rate)));

            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        public ContactsInfo() : base()
        {
          
        }


        


        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copies the delegate to a local first, so a handler unsubscribing between the null
            // check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
                changed(this, eventArgs);
        }
    }
}
