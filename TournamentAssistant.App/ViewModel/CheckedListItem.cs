/*
 * Wraps any item with a checked flag for binding, raising PropertyChanged whenever Item or
 * IsChecked is set, even to the value it already holds.
 */
using System.ComponentModel;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.ViewModel
{
    public class CheckedListItem<T> : INotifyPropertyChanged
    {
        private bool _isChecked;
        private T _item;

        public event PropertyChangedEventHandler PropertyChanged;

        public CheckedListItem() { }
        /// <summary>
        /// Fields are assigned directly here, so construction raises no PropertyChanged; the
        /// parameterless form leaves Item at default(T) and IsChecked false.
        /// </summary>
        public CheckedListItem(T item, bool isChecked = false)
        {
            this._item = item;
            this._isChecked = isChecked;
        }

        public T Item
        {
            get { return _item; }
            set
            {
                _item = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Item)));
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
