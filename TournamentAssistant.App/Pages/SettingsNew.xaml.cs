/*
 * Builds the settings page's inner tab menu from the NewSettingsViewModel in DataContext. When all
 * formats are shown, the menu has one tab per format the tournament allows; otherwise it has a
 * fixed set of tabs for pattern or fight settings. The menu is built twice: on navigation to the
 * page, after reloading the view model, and again from OnLoaded through a Dispatcher callback that
 * does not reload. Each build hides the menu, swaps in a fresh LinkCollection, selects its first
 * link and shows the menu again. Leaving the page clears the selection and the links.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TournamentAssistant.App.ViewModel;
using UserControl = System.Windows.Controls.UserControl;

namespace TournamentAssistant.App.Pages
{
    public partial class SettingsNew : UserControl, IContent
    {
        public SettingsNew()
        {
            this.InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Leaves the menu empty; the next OnNavigatedTo or OnLoaded builds a new link set.
            this.InternalMenu.SelectedSource = null;
            this.InternalMenu.Links.Clear();
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // A direct cast: a DataContext of any other type throws InvalidCastException, while
            // null skips the whole build.
            var viewModel = (NewSettingsViewModel)DataContext;
            if (viewModel != null)
            {
                // Called before any flag below is read, so the tabs are chosen from whatever state
                // the reload leaves.
                viewModel.ReloadViewModel();
                // The menu stays hidden while its links are replaced and is shown again only after
                // a first tab is selected.
                InternalMenu.Visibility = Visibility.Collapsed;
                InternalMenu.Links.Clear();
                // A fresh collection is filled here and assigned whole below, instead of adding to
                // InternalMenu.Links one link at a time.
                var links = new FirstFloor.ModernUI.Presentation.LinkCollection();
                // All-formats mode gives one tab per allowed format, in the order Fights,
                // Patterns, PowerBreaking, SpecialTechnique; a tournament allowing none gets an
                // empty menu.
                if (viewModel.AllFormatsVisible)
                {
                    if (viewModel.TournamentAllowedFormats[Core.Enums.TournamentFormats.Fights])
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Поединки", Source = new Uri("/Pages/Stage1/Info/FightsSettings.xaml", UriKind.Relative) });
                    }
                    if (viewModel.TournamentAllowedFormats[Core.Enums.TournamentFormats.Patterns])
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Формальные комплексы", Source = new Uri("/Pages/Stage1/Info/PatternSettings.xaml", UriKind.Relative) });
                    }
                    // The PowerBreaking and SpecialTechnique tabs open the same PatternSettings
                    // page as the Patterns tab and differ only in display name.
                    if (viewModel.TournamentAllowedFormats[Core.Enums.TournamentFormats.PowerBreaking])
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Разбивание предметов", Source = new Uri("/Pages/Stage1/Info/PatternSettings.xaml", UriKind.Relative) });
                    }
                    if (viewModel.TournamentAllowedFormats[Core.Enums.TournamentFormats.SpecialTechnique])
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Специальная техника", Source = new Uri("/Pages/Stage1/Info/PatternSettings.xaml", UriKind.Relative) });
                    }
                }
                else
                {
                    // In single-format mode, pattern settings win when IsPattern is set, the fight
                    // tabs need IsFight, and with neither flag the menu gets no links.
                    if (viewModel.IsPattern)
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Настройки формальных комплексов", Source = new Uri("/Pages/Stage1/Info/PatternProperties.xaml", UriKind.Relative) });
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Категории для выступлений", Source = new Uri("/Pages/Stage1/Info/PatternCategories.xaml", UriKind.Relative) });
                    }
                    else if (viewModel.IsFight)
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "турнирные сетки", Source = new Uri("/Pages/Stage1/Info/BracketsSettings.xaml", UriKind.Relative) });
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Весовые категории", Source = new Uri("/Pages/Stage1/Info/CategoriesList.xaml", UriKind.Relative) });
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Типы завершения", Source = new Uri("/Pages/Stage1/Info/ReasonsList.xaml", UriKind.Relative) });
                    }
                }
                InternalMenu.Links = links;
                // With no links, FirstOrDefault gives null and ?. leaves the selection null, so
                // the menu is shown with nothing selected.
                InternalMenu.SelectedSource = this.InternalMenu.Links.FirstOrDefault()?.Source;
                InternalMenu.Visibility = Visibility.Visible;
            }
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        /// <summary>
        /// Builds the same menu a second time without reloading the view model. The view model is
        /// read from DataContext now, but the links are built in a Dispatcher callback that runs
        /// after the current event handling finishes.
        /// </summary>
        private void OnLoaded(object sender, System.EventArgs e)
        {
            // Requires a NewSettingsViewModel here: unlike OnNavigatedTo, nothing checks for null
            // before the callback dereferences it.
            var viewModel = (NewSettingsViewModel)DataContext;
            // BeginInvoke only queues the lambda and returns at once; the build happens later on
            // the dispatcher's thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                InternalMenu.Visibility = Visibility.Collapsed;
                InternalMenu.Links.Clear();
                var links = new FirstFloor.ModernUI.Presentation.LinkCollection();
                // This branch matches the all-formats branch of OnNavigatedTo, so both builds give
                // the same tabs in that mode.
                if (viewModel.AllFormatsVisible)
                {
                    if (viewModel.TournamentAllowedFormats[Core.Enums.TournamentFormats.Fights])
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Поединки", Source = new Uri("/Pages/Stage1/Info/FightsSettings.xaml", UriKind.Relative) });
                    }
                    if (viewModel.TournamentAllowedFormats[Core.Enums.TournamentFormats.Patterns])
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Формальные комплексы", Source = new Uri("/Pages/Stage1/Info/PatternSettings.xaml", UriKind.Relative) });
                    }
                    if (viewModel.TournamentAllowedFormats[Core.Enums.TournamentFormats.PowerBreaking])
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Разбивание предметов", Source = new Uri("/Pages/Stage1/Info/PatternSettings.xaml", UriKind.Relative) });
                    }
                    if (viewModel.TournamentAllowedFormats[Core.Enums.TournamentFormats.SpecialTechnique])
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Специальная техника", Source = new Uri("/Pages/Stage1/Info/PatternSettings.xaml", UriKind.Relative) });
                    }
                }
                else
                {
                    // Pattern-only gets the pattern tabs, as in OnNavigatedTo (this rebuild runs after
                    // it, so its links are the ones shown); any other case gets the fight tabs.
                    if (viewModel.IsPattern)
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Настройки формальных комплексов", Source = new Uri("/Pages/Stage1/Info/PatternProperties.xaml", UriKind.Relative) });
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Категории для выступлений", Source = new Uri("/Pages/Stage1/Info/PatternCategories.xaml", UriKind.Relative) });
                    }
                    else
                    {
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "турнирные сетки", Source = new Uri("/Pages/Stage1/Info/BracketsSettings.xaml", UriKind.Relative) });
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Весовые категории", Source = new Uri("/Pages/Stage1/Info/CategoriesList.xaml", UriKind.Relative) });
                        links.Add(new FirstFloor.ModernUI.Presentation.Link
                        { DisplayName = "Типы завершения", Source = new Uri("/Pages/Stage1/Info/ReasonsList.xaml", UriKind.Relative) });
                    }
                }
                // Replacing the collection discards the links OnNavigatedTo set, and the first tab
                // is selected afresh.
                InternalMenu.Links = links;
                InternalMenu.SelectedSource = this.InternalMenu.Links.FirstOrDefault()?.Source;
                InternalMenu.Visibility = Visibility.Visible;
            }));
        }
    }
}
