using System.Windows;

namespace TournamentAssistant.App.Pages.Popups
{
    /// <summary>
    /// Placeholder for the window that distributes weight categories over the areas
    /// (CategoriesAreaFormViewModel); the real window replaces it.
    /// </summary>
    public partial class CategoriesAreaForm : Window
    {
        public CategoriesAreaForm()
        {
            InitializeComponent();
        }
    }
}
