// Stand-in for the FirstFloor.ModernUI library (not served by the package registry here).
// A window with a menu (a row of link groups, then the selected group's links) above the page
// of ContentSource. The window builds its own content, so a subclass must not set Content.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
        public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register(
            nameof(ContentSource), typeof(Uri), typeof(ModernWindow), new PropertyMetadata(null, OnContentSourceChanged));

        private readonly ListBox groupList = MenuRow(18);
        private readonly ListBox linkList = MenuRow(13);
        private readonly ModernFrame frame = new ModernFrame();
        private LinkGroupCollection menuLinkGroups;
        private bool syncing;

        public ModernWindow()
        {
            var menu = new StackPanel { Children = { groupList, linkList } };
            DockPanel.SetDock(menu, Dock.Top);
            Content = new DockPanel { Children = { menu, frame } };
            groupList.SelectionChanged += OnGroupSelected;
            linkList.SelectionChanged += OnLinkSelected;
            MenuLinkGroups = new LinkGroupCollection();
        }

        /// <summary>The uri of the page shown; setting it navigates there.</summary>
        public Uri ContentSource
        {
            get => (Uri)GetValue(ContentSourceProperty);
            set => SetValue(ContentSourceProperty, value);
        }

        /// <summary>Loads the pages of this window (a DefaultContentLoader unless replaced).</summary>
        public IContentLoader ContentLoader
        {
            get => frame.ContentLoader;
            set => frame.ContentLoader = value;
        }

        /// <summary>The menu; groups and links added or removed later show up at once.</summary>
        public LinkGroupCollection MenuLinkGroups
        {
            get => menuLinkGroups;
            set
            {
                if (menuLinkGroups != null)
                {
                    menuLinkGroups.CollectionChanged -= OnMenuChanged;
                }

                menuLinkGroups = value;
                groupList.ItemsSource = value;
                if (value != null)
                {
                    value.CollectionChanged += OnMenuChanged;
                }

                UpdateMenu();
            }
        }

        private static ListBox MenuRow(double fontSize)
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ListBox
            {
                ItemsPanel = new ItemsPanelTemplate(panel),
                DisplayMemberPath = nameof(LinkGroup.DisplayName),
                FontSize = fontSize,
                BorderThickness = new Thickness(0)
            };
        }

        private static void OnContentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (ModernWindow)d;
            if (window.syncing)
            {
                return;
            }

            if (!window.frame.Navigate((Uri)e.NewValue))
            {
                window.syncing = true;
                window.SetCurrentValue(ContentSourceProperty, e.OldValue);
                window.syncing = false;
            }

            window.UpdateMenu();
        }

        private void OnMenuChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateMenu();
        }

        private void OnGroupSelected(object sender, SelectionChangedEventArgs e)
        {
            if (syncing || !(groupList.SelectedItem is LinkGroup group))
            {
                return;
            }

            linkList.ItemsSource = group.Links;
            var first = group.Links.FirstOrDefault();
            if (first != null)
            {
                ContentSource = first.Source;
            }

            UpdateMenu();
        }

        private void OnLinkSelected(object sender, SelectionChangedEventArgs e)
        {
            if (syncing || !(linkList.SelectedItem is Link link))
            {
                return;
            }

            ContentSource = link.Source;
            UpdateMenu();
        }

        /// <summary>
        /// Selects the group and link of the page shown: the selected group if it holds the page,
        /// else the first group that does; a group holding no such link stays selected while it
        /// is in the menu. The link is the one with the same uri, else the first one of the same
        /// page (links such as "#1" and "#2" share a page).
        /// </summary>
        private void UpdateMenu()
        {
            var key = DefaultContentLoader.WithoutFragment(ContentSource)?.OriginalString;
            Func<Link, bool> isShown = l => key != null && DefaultContentLoader.WithoutFragment(l.Source)?.OriginalString == key;
            var groups = menuLinkGroups ?? new LinkGroupCollection();
            var selected = groupList.SelectedItem as LinkGroup;
            var group = selected != null && selected.Links.Any(isShown)
                ? selected
                : groups.FirstOrDefault(g => g.Links.Any(isShown)) ?? (groups.Contains(selected) ? selected : null);

            syncing = true;
            groupList.SelectedItem = group;
            linkList.ItemsSource = group?.Links;
            linkList.SelectedItem = group?.Links.FirstOrDefault(l => l.Source == ContentSource) ?? group?.Links.FirstOrDefault(isShown);
            syncing = false;
        }
    }
}
