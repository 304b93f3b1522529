// Stand-in for the FirstFloor.ModernUI library (not served by the package registry here).
// A list of links on the left and the selected link's page beside it.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// Shows its links as a list docked on the left beside a frame that navigates to
    /// SelectedSource. Unlike the ModernUI ModernTab, this stub has no Layout or ContentLoader
    /// property, so pages always come from a DefaultContentLoader.
    /// </summary>
    public class ModernTab : UserControl
    {
        public static readonly DependencyProperty SelectedSourceProperty = DependencyProperty.Register(
            nameof(SelectedSource), typeof(Uri), typeof(ModernTab), new PropertyMetadata(null, OnSelectedSourceChanged));

        private readonly ListBox linkList = new ListBox { DisplayMemberPath = nameof(Link.DisplayName), MinWidth = 150 };
        private readonly ModernFrame frame = new ModernFrame();
        private LinkCollection links;
        private bool reverting;

        public ModernTab()
        {
            DockPanel.SetDock(linkList, Dock.Left);
            Content = new DockPanel { Children = { linkList, frame } };
            linkList.SelectionChanged += (sender, e) =>
            {
                if (linkList.SelectedItem is Link link)
                {
                    SelectedSource = link.Source;
                }
            };
            Links = new LinkCollection();
        }

        public LinkCollection Links
        {
            get => links;
            set
            {
                links = value;
                linkList.ItemsSource = value;
                SelectLink();
            }
        }

        /// <summary>The uri of the page shown; setting it navigates there (null shows no page).</summary>
        public Uri SelectedSource
        {
            get => (Uri)GetValue(SelectedSourceProperty);
            set => SetValue(SelectedSourceProperty, value);
        }

        private static void OnSelectedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tab = (ModernTab)d;
            if (tab.reverting)
            {
                return;
            }

            if (!tab.frame.Navigate((Uri)e.NewValue))
            {
                tab.reverting = true;
                tab.SetCurrentValue(SelectedSourceProperty, e.OldValue);
                tab.reverting = false;
            }

            tab.SelectLink();
        }

        private void SelectLink()
        {
            linkList.SelectedItem = links?.FirstOrDefault(l => l.Source != null && l.Source == SelectedSource);
        }
    }
}
