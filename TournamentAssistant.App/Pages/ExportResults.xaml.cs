/*
 * Code-behind for a page that reloads its IViewModel DataContext on each navigation to it, and
 * again after a successful login dialog opened from its button.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.Pages.Popups;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages
{
    /// <summary>
    /// Interaction logic for ExportResults.xaml
    /// </summary>
    public partial class ExportResults : IContent
    {
        public ExportResults()
        {
            InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }
        
      public void OnNavigatedFrom(NavigationEventArgs e) { }

        /// <summary>
        /// Загрузка данных при переходе на страницу
        /// </summary>
        /// <param name="e"></param>
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            var dc = ((IViewModel)DataContext);
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var window = new Login {Owner = Application.Current.MainWindow};
            // The Login window is modal and owned by the main window; ShowDialog returns bool?,
            // and only an explicit true triggers the reload, so cancelling or closing leaves the
            // data as it was.
            var result = window.ShowDialog();

            if (result != null && (bool) result) {
                var dc = ((IViewModel) DataContext);
                dc?.ReloadViewModel();
            }
        }
    }
}
