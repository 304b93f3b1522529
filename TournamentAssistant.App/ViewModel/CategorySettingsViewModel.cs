/*
 * Backs a category settings dialog that holds the chosen area (1 to 5) and execution schema for
 * one tournament category, and closes the dialog with a positive result on confirmation. Assigning
 * Category copies the category's area and schema into the editable properties and trims the schema
 * list. Picking a schema other than the one stored on the category turns on the error message.
 * Every property setter raises a change notification so bound controls refresh.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Linq;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.ViewModel
{
    public class CategorySettingsViewModel : ViewModelBase
    {
        private bool _loading;
        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }
        private bool _showErrorMessage;
        public bool ShowErrorMessage
        {
            get => _showErrorMessage;
            set
            {
                _showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
            }
        }
        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        private bool _execution;
        public bool Execution
        {
            get => _execution;
            set
            {
                _execution = value;
                RaisePropertyChanged(() => Execution);
            }
        }

        private TournamentCategory _category;
        /// <summary>
        /// The field is assigned before SelectedSchema is set because the SelectedSchema setter
        /// reads Category. Since the stored schema is copied in, that comparison matches and
        /// ShowErrorMessage ends up false.
        /// </summary>
        public TournamentCategory Category
        {
            get => _category;
            set
            {
                _category = value;
                RaisePropertyChanged(() => Category);
                Area = _category.Area;
                SelectedSchema = _category.BracketsInfo.ExecutionSchema;
                // Round robin is offered only for 3 to 5 competitors; with 2 or 6 it is removed from
                // the list. Removing from the same List does not raise a change notification, so
                // Category must be set before the view reads ExecutionSchemas.
                if (_category.People.Count < 3 || _category.People.Count > 5)
                {
                    // FirstOrDefault picks the round robin entry, and Remove deletes only its
                    // first occurrence from the list.
                    var roundRobinOption = ExecutionSchemas.FirstOrDefault(s => s == ExecutionSchema.RoundRobin);
                    ExecutionSchemas.Remove(roundRobinOption);
                }
            }
        }

        private List<ExecutionSchema> _executionSchemas;
        public List<ExecutionSchema> ExecutionSchemas
        {
            get => _executionSchemas;
            set
            {
                _executionSchemas = value;
                RaisePropertyChanged(() => ExecutionSchemas);
            }
        }

        private ExecutionSchema _selecetdSchema;
        /// <summary>
        /// Each pick is compared with the schema saved on the category. For example, if the
        /// category holds RoundRobin and another schema is picked, ShowErrorMessage becomes true,
        /// and picking RoundRobin again sets it back to false. Category must already be set, since
        /// the comparison dereferences it.
        /// </summary>
        public ExecutionSchema SelectedSchema
        {
            get => _selecetdSchema;
            set
            {
                _selecetdSchema = value;
                RaisePropertyChanged(() => SelectedSchema);
                if(_selecetdSchema != Category.BracketsInfo.ExecutionSchema)
                {
                    ShowErrorMessage = true;
                    return;
                }
                ShowErrorMessage = false;
            }
        }

        private List<int> _areas;
        public List<int> Areas
        {
            get => _areas;
            set
            {
                _areas = value;
                RaisePropertyChanged(() => Areas);
            }
        }

        private int _area;
        public int Area
        {
            get => _area;
            set
            {
                _area = value;
                RaisePropertyChanged(() => Area);
            }
        }

        public RelayCommand YesCommand { get; private set; }

        public CategorySettingsViewModel()
        {
            ShowErrorMessage = false;
            Loading = false;
            // Lists every ExecutionSchema value sorted ascending by its numeric value (cast to
            // byte), giving the full list that the Category setter may later trim.
            ExecutionSchemas = ((ExecutionSchema[])System.Enum.GetValues(typeof(ExecutionSchema))).OrderBy(s => (byte)s).ToList();
            // The can-execute function always returns true, so this view model never disables the
            // confirm button.
            YesCommand = new RelayCommand(YesCommandExecute, () => { return true; });
            Areas = new List<int>();
            // Offers areas 1 to 5. Area starts at 1 until a Category assignment replaces it with
            // the category's own area.
            for (int i = 1; i <= 5; i++)
            {
                Areas.Add(i);
            }
            Area = 1;
        }

        /// <summary>
        /// Walks the open application windows and handles only the first CategorySettings window it
        /// finds. It sets DialogResult to true so the caller's ShowDialog returns true, then closes
        /// the window. If no such window is open, nothing happens.
        /// </summary>
        private void YesCommandExecute()
        {
            foreach (var window in App.Current.Windows)
            {
                if (window is CategorySettings)
                {
                    (window as CategorySettings).DialogResult = true;
                    (window as CategorySettings).Close();
                    return;
                }
            }
        }
    }
}
