/*
 * Wraps an ApiG3PoC so a completion percentage can be edited. NewPoc snaps its input to a multiple
 * of five and flags whether the result differs from the stored Percentage_of_completion. It then
 * passes the result to NewPocToDisplay, which raises PropertyChanged so bound views refresh.
 */
using Albelio.Solrimex.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Albelio.Solrimex.Mobile.ViewModels
{
    public class PocViewModel : ApiG3PoC, INotifyPropertyChanged
    {
        public PocViewModel()
        {

        }

        public bool HasChanged { get; set; }
        int newPoc;
        public int NewPoc
        {
            get { return newPoc; }
            set
            {
                newPoc = value;
                // Rounds to the nearest multiple of five: 12 gives 2.4, which rounds to 2 and
                // stores 10, while 13 gives 2.6, which rounds to 3 and stores 15.
                var roundedFifths = Math.Round(newPoc / 5.0, MidpointRounding.AwayFromZero);
                newPoc = (int)(roundedFifths * 5);
                // This compares the new rounded value with the stored percentage, so reverting
                // to the original clears HasChanged.
                HasChanged = newPoc != Percentage_of_completion;
                // NewPoc raises no event itself, so the notification is carried by the display
                // property.
                NewPocToDisplay = newPoc;
            }
        }

        int newPocToDisplay;
        public int NewPocToDisplay
        {
            get { return newPocToDisplay; }
            set
            {
                newPocToDisplay = value;
                OnPropertyChanged(nameof(NewPocToDisplay));
            }
        }

        #region EVENTS/FUNCTIONS
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value,[CallerMemberName] string propertyName = null)
        {
            // Returns false and raises nothing when the value is unchanged.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            field = value;
            OnPropertyChanged(propertyName);

            return true;
        }
        #endregion
    }
}
