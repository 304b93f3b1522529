/*
 * A tab menu page whose tabs all follow one fight number passed as a URI fragment. Plain
 * navigation reloads the view model and selects the first tab. Fragment navigation instead points
 * every tab at that number and then selects the first tab.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using System;
using System.Linq;
using System.Windows.Controls;
using TournamentAssistant.App.ViewModel;
using UserControl = System.Windows.Controls.UserControl;

namespace TournamentAssistant.App.Pages
{
    public partial class ExecutionMenu : UserControl, IContent
    {
        public ExecutionMenu()
        {
            this.InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
            var FightNumber = Convert.ToInt32(e.Fragment);
            foreach (var link in menuTab.Links)
            {
                // Example: a link 'X.xaml#3' with fragment '7' becomes 'X.xaml#7'; a link without
                // '#' simply gains '#7'.
                var sourceWithoutFragment = link.Source.ToString().Split('#')[0];
                link.Source = new Uri($"{sourceWithoutFragment}#{FightNumber}", UriKind.Relative);
            }

            this.menuTab.SelectedSource = this.menuTab.Links.FirstOrDefault()?.Source;
        }
        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.menuTab.SelectedSource = null;
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // With a fragment, OnFragmentNavigation sets the links and selection, so the reload is
            // skipped.
            if (!e.Source.ToString().Contains('#'))
            {
                var viewModel = (IViewModel)DataContext;
                viewModel?.ReloadViewModel();
                this.menuTab.SelectedSource = this.menuTab.Links.FirstOrDefault()?.Source;
            }
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
    }
}
