/*
 * Holds a title and description for a message form, raising change notifications so bound controls
 * update when either is set.
 */
using GalaSoft.MvvmLight;

namespace TournamentAssistant.App.ViewModel
{
    public class MessageFormViewModel : ViewModelBase
    {
        private string _description;
        private string _title;

        public string Description
        {
            get => _description;
            set { _description = value; RaisePropertyChanged(() => Description); }
        }

        public string Title
        {
            get => _title;
            set { _title = value; RaisePropertyChanged(() => Title); }
        }
    }
}
