/*
 * Draws a tournament bracket tree as a WPF grid of buttons and lets the user either pick winners
 * or choose first-round sportsmen to swap. Assigning the BracketsInfo dependency property runs
 * VisualizeBrackets, which clears old content, lays out the main tree under a row of round labels
 * and, for schemas other than two third places, adds one tab per extra round. VisualizeNode
 * recurses through each TournamentPair and places a bordered button per node, connector lines and
 * pair-order labels. The other dependency properties only copy their values into private fields,
 * which rendering and the mouse handlers read later. In execution mode, clicks on a ready pair
 * raise the bubbling Tap event; otherwise, clicks on open first-round slots collect up to two
 * person ids and raise Swap, while hovering fills one shared popup with sportsman details.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TournamentAssistant.Core.Enums;
using TournamentAssistant.App.Views;
using TournamentAssistant.App.Infrastracture.Helpers;
using TournamentAssistant.Core.Helpers;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;
using GalaSoft.MvvmLight.Messaging;
using System.Collections;
using System.Windows.Xps;
using System.Drawing.Printing;
using System.Windows.Xps.Packaging;
using PdfSharp.Pdf;
using System.Windows.Markup;


namespace TournamentAssistant.App.Content
{
    /// <summary>
    /// Interaction logic for PatternBracketsControl.xaml
    /// </summary>
    public partial class PatternBracketsControl : UserControl
    {
        /// <summary>
        /// The popup is static, so every PatternBracketsControl in the process moves and refills
        /// the same window. Each hover handler sets the placement target and data before opening
        /// it, and each leave handler closes it.
        /// </summary>
        private static DraggablePopup _popup = new DraggablePopup();

        /// <summary>
        /// Bubbles up from the control. RaiseTapEvent stores the clicked TournamentPair as the
        /// event's Source, so handlers read the pair from there.
        /// </summary>
        public static readonly RoutedEvent TapEvent =
            EventManager.RegisterRoutedEvent("Tap", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PatternBracketsControl));

        /// <summary>
        /// Bubbles with a List&lt;Guid&gt; of the currently selected person ids as Source.
        /// Btn_Click raises it after every click on a button wired for swapping, even when the
        /// selection did not change.
        /// </summary>
        public static readonly RoutedEvent SwapEvent =
            EventManager.RegisterRoutedEvent("Swap", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PatternBracketsControl));

        /// <summary>
        /// Like the other properties below, the change callback only caches the value in a field
        /// and redraws nothing. ExecutionMode, the colours, the area and the numbering flags
        /// therefore have to be set before BracketsInfo to affect the buttons it builds.
        /// </summary>
        public static readonly DependencyProperty ExecutionModeProperty =
            DependencyProperty.Register("ExecutionMode", typeof(bool), typeof(PatternBracketsControl),
                    new FrameworkPropertyMetadata(SetExecutionMode));

        /// <summary>
        /// Runs only when the value actually changes. A control left at the default false never
        /// enters here, which matches the field's own default of false.
        /// </summary>
        private static void SetExecutionMode(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PatternBracketsControl PatternBracketsControl = (PatternBracketsControl)sender;
            PatternBracketsControl._executionMode = (bool)e.NewValue;
        }

        public static readonly DependencyProperty LeftColorProperty =
          DependencyProperty.Register("LeftColor", typeof(string), typeof(PatternBracketsControl),
                  new FrameworkPropertyMetadata(SetLeftColor));

        /// <summary>
        /// The cached string is later parsed with ColorTranslator.FromHtml in VisualizeNode, so it
        /// has to be in an HTML colour format, such as a hex code or a colour name.
        /// </summary>
        private static void SetLeftColor(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PatternBracketsControl PatternBracketsControl = (PatternBracketsControl)sender;
            PatternBracketsControl._leftColor = e.NewValue.ToString();
        }

        public static readonly DependencyProperty RightColorProperty =
          DependencyProperty.Register("RightColor", typeof(string), typeof(PatternBracketsControl),
                  new FrameworkPropertyMetadata(SetRightColor));

        private static void SetRightColor(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PatternBracketsControl PatternBracketsControl = (PatternBracketsControl)sender;
            PatternBracketsControl._rightColor = e.NewValue.ToString();
        }

        /// <summary>
        /// The change callback is VisualizeBrackets, which rebuilds the whole view when a new value
        /// is assigned. Changing the current BracketsInfo object in place triggers no rebuild.
        /// </summary>
        public static readonly DependencyProperty BracketsInfoProperty =
            DependencyProperty.Register("BracketsInfo", typeof(BracketsInfo), typeof(PatternBracketsControl),
                    new FrameworkPropertyMetadata(VisualizeBrackets));

        /// <summary>
        /// The area number drives the pair-order labels. It selects the entry in NodesOrderByArea
        /// and, when UseAreaLetter is on, is turned into a letter prefix.
        /// </summary>
        public static readonly DependencyProperty AreaProperty =
         DependencyProperty.Register("Area", typeof(int), typeof(PatternBracketsControl),
                 new FrameworkPropertyMetadata(SetArea));

        private static void SetArea(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PatternBracketsControl PatternBracketsControl = (PatternBracketsControl)sender;
            PatternBracketsControl._area = (int)e.NewValue;
        }

        public static readonly DependencyProperty UseContiniousNumberingProperty =
    DependencyProperty.Register("UseContiniousNumbering", typeof(bool), typeof(PatternBracketsControl),
            new FrameworkPropertyMetadata(SetUseContiniousNumbering));

        private static void SetUseContiniousNumbering(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PatternBracketsControl PatternBracketsControl = (PatternBracketsControl)sender;
            PatternBracketsControl._useContiniousNumbering = (bool)e.NewValue;
        }

        public static readonly DependencyProperty UseAreaLetterProperty =
DependencyProperty.Register("UseAreaLetter", typeof(bool), typeof(PatternBracketsControl),
        new FrameworkPropertyMetadata(SetUseAreaLetter));

        private static void SetUseAreaLetter(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PatternBracketsControl PatternBracketsControl = (PatternBracketsControl)sender;
            PatternBracketsControl._useAreaLetter = (bool)e.NewValue;
        }

        /// <summary>
        /// Maps an area number to a flag. An entry set to false makes AddPairtOrderInfo show "?" in
        /// place of the order numbers for that area.
        /// </summary>
        public static readonly DependencyProperty NodesOrderByAreaProperty =
DependencyProperty.Register("NodesOrderByArea", typeof(Dictionary<int, bool>), typeof(PatternBracketsControl),
    new FrameworkPropertyMetadata(SetNodesOrderByArea));

        private static void SetNodesOrderByArea(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PatternBracketsControl PatternBracketsControl = (PatternBracketsControl)sender;
            PatternBracketsControl._nodesOrderByArea = (Dictionary<int, bool>)e.NewValue;
        }

        public bool ExecutionMode
        {
            get { return (bool)GetValue(ExecutionModeProperty); }
            set { SetValue(ExecutionModeProperty, value); }
        }

        public string LeftColor
        {
            get { return (string)GetValue(LeftColorProperty); }
            set { SetValue(LeftColorProperty, value); }
        }

        public string RightColor
        {
            get { return (string)GetValue(RightColorProperty); }
            set { SetValue(RightColorProperty, value); }
        }

        public BracketsInfo BracketsInfo
        {
            get { return (BracketsInfo)GetValue(BracketsInfoProperty); }
            set { SetValue(BracketsInfoProperty, value); }
        }

        public int Area
        {
            get { return (int)GetValue(AreaProperty); }
            set { SetValue(AreaProperty, value); }
        }

        public bool UseContiniousNumbering
        {
            get { return (bool)GetValue(UseContiniousNumberingProperty); }
            set { SetValue(UseContiniousNumberingProperty, value); }
        }

        public bool UseAreaLetter
        {
            get { return (bool)GetValue(UseAreaLetterProperty); }
            set { SetValue(UseAreaLetterProperty, value); }
        }

        public Dictionary<int, bool> NodesOrderByArea
        {
            get { return (Dictionary<int, bool>)GetValue(NodesOrderByAreaProperty); }
            set { SetValue(NodesOrderByAreaProperty, value); }
        }

        public event RoutedEventHandler Tap
        {
            add { AddHandler(TapEvent, value); }
            remove { RemoveHandler(TapEvent, value); }
        }

        private void RaiseTapEvent(TournamentPair source)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PatternBracketsControl.TapEvent, source);
            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler Swap
        {
            add { AddHandler(SwapEvent, value); }
            remove { RemoveHandler(SwapEvent, value); }
        }

        private void RaiseSwapEvent(List<Guid> source)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PatternBracketsControl.SwapEvent, source);
            RaiseEvent(newEventArgs);
        }

        public delegate void ButtonClickedEventHandler(object sender, EventArgs e);

        private bool _executionMode;
        private string _leftColor;
        private string _rightColor;
        /// <summary>
        /// Cached so the hover popup can look up sportsman details by id after rendering. It is
        /// assigned even when the new value is null.
        /// </summary>
        private BracketsInfo _bracketsInfo;
        private int _area;
        private bool _useContiniousNumbering;
        private bool _useAreaLetter;
        private Dictionary<int, bool> _nodesOrderByArea;


        /// <summary>
        /// Content for swapping
        /// </summary>
        Dictionary<Guid, Button> toSwapSource = new Dictionary<Guid, Button>();

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public PatternBracketsControl()
        {
            InitializeComponent();

        }
        #endregion


        #region Visualization

        /// <summary>
        /// Change callback for BracketsInfo. It resets the swap selection before the null check, so
        /// assigning null empties the selection but leaves the previous drawing on screen.
        /// </summary>
        private static void VisualizeBrackets(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PatternBracketsControl ctrl = (PatternBracketsControl)sender;
            BracketsInfo bracketsInfo = e.NewValue as BracketsInfo;

            ctrl._bracketsInfo = bracketsInfo;

            ctrl.toSwapSource.Clear();

            if (bracketsInfo == null) return;

            //clear any old data
            ctrl.MainContainer.Child = null;
            ctrl.TopContainer.Child = null;

            // Every tab after the first holds an extra round from an earlier build. Index 1 is
            // removed cnt-1 times because each removal shifts the rest down; with 4 tabs, three
            // removals leave only tab 0.
            var items = ctrl.TabCtrl.Items;
            if (items.Count > 1)
            {
                var cnt = items.Count;
                for (var i = 1; i < cnt; i++)
                {
                    ctrl.TabCtrl.Items.RemoveAt(1);
                }
            }

            // The two-third-places schema shows only the main tree. Every other schema also gets
            // extra-round tabs.
            if (bracketsInfo.ExecutionSchema == ExecutionSchema.SingleEliminationTwoThirdPlaces)
                ctrl.VisualizeSingleEliminationTwoThirdPlaces(ctrl, bracketsInfo);
            else
                ctrl.VisualizeOlimpicWithExtraRounds(ctrl, bracketsInfo);

            // Applied after the extra-round tabs have been added, so an index above 0 can select
            // one of them.
            ctrl.TabCtrl.SelectedIndex = bracketsInfo.TabIndex;
        }

        private void VisualizeOlimpicWithExtraRounds(PatternBracketsControl ctrl, BracketsInfo info)
        {
            Grid bracketsGrid;

            // The depth of the main tree sets how many round labels the header gets.
            // VisualizeBrackets computes the depth again for its own grid.
            var maxDepth = BracketsHelper.GetMaxDepth(info.Main);

            //main brackets
            VisualizeBrackets(info, info.Main, out bracketsGrid);
            ctrl.TopContainer.Child = CreateRoundsHeader(info, maxDepth);
            ctrl.MainContainer.Child = bracketsGrid;

            //extrarounds
            if (info.ExtraRounds != null && info.ExtraRounds.Count > 0)
            {
                // Each extra round becomes its own tab, titled with its upper-cased description
                // and appended after the main tab in list order.
                foreach (var round in info.ExtraRounds)
                {
                    var tabItm = new TabItem()
                    {
                        Header = round.Description.ToUpper()
                    };

                    tabItm.Content = VisualizeExtraRound(info, round);

                    ctrl.TabCtrl.Items.Add(tabItm);
                }
            }

        }

        /// <summary>
        /// Centres an extra round's bracket in a scrollable view. The star-sized outer columns take
        /// the spare width, so the auto-sized middle column sits in the centre, with the title in
        /// row 0 and the bracket in row 1.
        /// </summary>
        private ScrollViewer VisualizeExtraRound(BracketsInfo info, ExtraRound round)
        {
            var scrollViewer = new ScrollViewer();
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;


            var parentGrid = new Grid();
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            parentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            parentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            var extraRoundBorder = new Border()
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var extraRoundTitleBorder = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Colors.Lavender),
                Background = new SolidColorBrush(Colors.GhostWhite),
                HorizontalAlignment = HorizontalAlignment.Stretch,

                Margin = new Thickness(1, 3, 1, 3),
                Padding = new Thickness(1),
            };


            TextBlock extraRoundTitleCell = new TextBlock()
            {
                Text = round.HeaderText,
                FontWeight = FontWeights.SemiBold,
                FontSize = 11,
                Foreground = new SolidColorBrush(Colors.DarkSlateGray),
                HorizontalAlignment = HorizontalAlignment.Center
            };

            extraRoundTitleBorder.Child = extraRoundTitleCell;



            // The title is added only when there is a bracket to show. The bracket border goes
            // into row 1 either way, and stays empty when Brackets is null.
            if (round.Brackets != null)
            {
                Grid bracketsGrid;
                // Extra rounds use the same grid builder as the main tree, so their rows are sized
                // from the sportsman count of the whole BracketsInfo, not from the round's own
                // tree.
                VisualizeBrackets(info, round.Brackets, out bracketsGrid);

                extraRoundBorder.Child = bracketsGrid;

                Grid.SetRow(extraRoundTitleBorder, 0);
                Grid.SetColumn(extraRoundTitleBorder, 1);
                parentGrid.Children.Add(extraRoundTitleBorder);
            }

            Grid.SetRow(extraRoundBorder, 1);
            Grid.SetColumn(extraRoundBorder, 1);
            parentGrid.Children.Add(extraRoundBorder);


            scrollViewer.Content = parentGrid;

            return scrollViewer;
        }


        /// <summary>
        /// Sizes a grid for one tree and starts the recursive draw at its root. Columns come from
        /// the tree depth, two per level: one for node buttons and one for connectors and order
        /// labels. Rows come from the sportsman count.
        /// </summary>
        private void VisualizeBrackets(BracketsInfo info, TournamentPair brackets, out Grid bracketsGrid, bool isDoubleElimination = false)
        {
            // A count that is not a power of two is replaced by the GetTopPowOfTwo result, so the
            // row span can be halved evenly at every level.
            var sportsmenCount = BracketsHelper.IsPowerOfTwo(info.SportsmenInfo.Count) ?
                info.SportsmenInfo.Count : BracketsHelper.GetTopPowOfTwo(info.SportsmenInfo.Count);

            var maxDepth = BracketsHelper.GetMaxDepth(brackets);

            int doubleEliminationFactor = isDoubleElimination ? 2 : 1;


            bracketsGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Stretch
            };

            //new column for every new depth
            for (int d = 0; d < (maxDepth * 2); d++)
            {
                bracketsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            }

            //new row for every half of sportsmen
            for (int d = 0; d <= sportsmenCount * 2 * doubleEliminationFactor; d++)
            {
                bracketsGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            }

            // In double elimination the grid is twice as tall. A dotted line is drawn across the
            // middle row, spanning every column except the last two.
            if (isDoubleElimination)
            {
                var doubleEliminationProcessBorder = new DottedHorizontalLine
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Center
                };

                Grid.SetRow(doubleEliminationProcessBorder, sportsmenCount * doubleEliminationFactor);
                Grid.SetColumn(doubleEliminationProcessBorder, 0);
                Grid.SetColumnSpan(doubleEliminationProcessBorder, bracketsGrid.ColumnDefinitions.Count - 2);
                bracketsGrid.Children.Add(doubleEliminationProcessBorder);
            }

            // The root starts at row sportsmenCount*factor, with count equal to that same value.
            // Each recursion halves count and moves the children count/2 rows up and down. With 8
            // slots the levels land on row 8, then rows 4 and 12, then 2, 6, 10 and 14, then the
            // odd rows. The root is drawn with the left colour, swapping is allowed and the popup
            // flag is off.
            VisualizeNode(info.SportsmenInfo, bracketsGrid, brackets, ((sportsmenCount * doubleEliminationFactor)), ((maxDepth * 2) - 1), (sportsmenCount * doubleEliminationFactor), false, true, false);

        }

        /// <summary>
        /// Builds one label, 150 units wide, per tree level. Labels dock to the right, so depth 0
        /// lands at the right edge above the root column and deeper rounds fill leftwards, matching
        /// the grid where the root is the rightmost column.
        /// </summary>
        private DockPanel CreateRoundsHeader(BracketsInfo info, int maxDepth)
        {
            var headerDockPanel = new DockPanel
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, 0, 0, 0)
            };


            for (int i = 0; i < maxDepth; i++)
            {

                var width = 150;
                // Only the first label gets a zero-width spacer. Each later label is preceded by a
                // 37-unit gap.
                AddTopRoundDescription(headerDockPanel, width, GeRoundDescription(i).ToUpper(), i == 0);
            }

            return headerDockPanel;
        }

        /// <summary>
        /// Draws only the main tree and its round header. Any extra rounds in info are not shown
        /// for this schema.
        /// </summary>
        private void VisualizeSingleEliminationTwoThirdPlaces(PatternBracketsControl ctrl, BracketsInfo info)
        {
            Grid bracketsGrid;

            var maxDepth = BracketsHelper.GetMaxDepth(info.Main);


            //main
            VisualizeBrackets(info, info.Main, out bracketsGrid);
            ctrl.TopContainer.Child = CreateRoundsHeader(info, maxDepth);
            ctrl.MainContainer.Child = bracketsGrid;

        }

        /// <summary>
        /// Draws one node, then recurses into its children. row and col locate the node's button.
        /// count is the row span of this subtree, so children sit count/2 rows above and below, two
        /// columns to the left. isRight picks which colour the border uses in execution mode.
        /// </summary>
        private void VisualizeNode(List<ShortSportsmanInfo> info, Grid bracketsGrid, TournamentPair node, int row, int col, int count, bool isRight, bool allowSwap = true, bool showPopup = false)
        {
            // Both colours are parsed before the null check, so the parsing also runs for the
            // calls made on missing children.
            var color = System.Drawing.ColorTranslator.FromHtml(_leftColor);
            var mediaLeft = Color.FromArgb(color.A, color.R, color.G, color.B);

            color = System.Drawing.ColorTranslator.FromHtml(_rightColor);
            var mediaRight = Color.FromArgb(color.A, color.R, color.G, color.B);

            // Missing children end the recursion here. The caller draws connector lines only
            // toward children that exist.
            if (node == null) return;

            // Each non-root node gets a horizontal line starting in the column to its right and
            // spanning two columns toward the parent's button. The right margin of 102 ends the
            // line that far before the far edge of the span.
            if (node.Parent != null)
            {
                var connectorLineBorder = new Border()
                {
                    BorderThickness = new Thickness(1d),
                    Height = 1d,
                    Margin = new Thickness(0, 0, 102, 0),
                    BorderBrush = new SolidColorBrush(Colors.LightGray),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetRow(connectorLineBorder, row);
                Grid.SetColumn(connectorLineBorder, col + 1);
                Grid.SetColumnSpan(connectorLineBorder, 2);
                bracketsGrid.Children.Add(connectorLineBorder);
            }

            // A node with no matching sportsman, either an empty slot or a PersonId not in the
            // list, still gets a button, with a blank number, name and team.
            ShortSportsmanInfo sportsmanInfo = info != null ? info.FirstOrDefault(i => i.Id == node.PersonId) : null;


            var txtStack = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };

            // UseContiniousNumbering chooses between the sortition number and the continuous
            // number for the label.
            var numberLabel = !_useContiniousNumbering ? sportsmanInfo?.SortitionNumber.ToString() : sportsmanInfo?.ContinuousNumber.ToString();

            //number border
            var numberTextCell = new Border
            {
                BorderThickness = new Thickness(0, 0, 1, 0),
                BorderBrush = new SolidColorBrush(Colors.Gray),
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Stretch,
                Child = new TextBlock()
                {
                    Text = numberLabel,

                    FontSize = 12,
                    Width = 25,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };


            txtStack.Children.Add(numberTextCell);

            var nameAndTeamPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(2, 0, 0, 0)
            };

            //name
            TextBlock nameTextBlock = new TextBlock()
            {
                Text = sportsmanInfo?.Name,

                FontSize = 11,
                Width = 125,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };

            //team
            TextBlock teamTextBlock = new TextBlock()
            {
                Text = sportsmanInfo?.Team.ToUpper(),
                FontSize = 8,
                Width = 125,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };


            nameAndTeamPanel.Children.Add(nameTextBlock);
            nameAndTeamPanel.Children.Add(teamTextBlock);

            txtStack.Children.Add(nameAndTeamPanel);


            //Top winner"s button
            var btn = new Button()
            {
                Width = 145,
                Content = txtStack,
                ClickMode = ClickMode.Press,
                BorderThickness = new Thickness(0),
                FontSize = 12,
                Tag = node,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Background = new SolidColorBrush(Colors.Transparent),
                HorizontalContentAlignment = HorizontalAlignment.Left
            };

            // The node is stored in the button's Tag, and every handler reads the pair back from
            // there. In execution mode, buttons handle winner selection and are disabled when the
            // pair is not ready. Outside it, the swap and popup handlers are attached only when
            // allowSwap or showPopup is set; otherwise the button has no handlers at all.
            if (_executionMode)
            {

                btn.Click += new RoutedEventHandler(button_Click);
                btn.MouseEnter += new MouseEventHandler(button_MouseOver);
                btn.MouseLeave += new MouseEventHandler(button_MouseLeave);
                btn.IsEnabled = SetEnabledProperty(btn, node); //disable btn if run button needed
            }
            else if (allowSwap | showPopup)
            {
                btn.MouseEnter += new MouseEventHandler(button_MouseOverNonExecutable);
                btn.MouseLeave += new MouseEventHandler(button_MouseLeaveNonExecutable);
                btn.Click += new RoutedEventHandler(Btn_Click);
            }


            //additional border for buttons
            var borderForButton = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = _executionMode ? (isRight ? new SolidColorBrush(mediaRight) : new SolidColorBrush(mediaLeft)) : new SolidColorBrush(Colors.Gray),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Child = btn,
                HorizontalAlignment = HorizontalAlignment.Left,
                //if changes in colours are planned, just change here: [transparent, not transparent]
                Tag = _executionMode ? (isRight ? new SolidColorBrush[] { new SolidColorBrush(Colors.Transparent), new SolidColorBrush(mediaRight) } : new SolidColorBrush[] { new SolidColorBrush(Colors.Transparent), new SolidColorBrush(mediaLeft) }) : new SolidColorBrush[] { new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Gray) }
            };

            // The border's Tag holds the unhovered background and the unhovered border brush, in
            // that order. button_MouseLeave casts it back to restore the look, so every button
            // border must carry this two-element array. In execution mode, right-hand children use
            // RightColor and all other nodes LeftColor; outside it, both are gray.
            Grid.SetRow(borderForButton, row);
            Grid.SetColumn(borderForButton, col);
            bracketsGrid.Children.Add(borderForButton);


            // Integer halving: count 8 gives children at plus and minus 4, then 2, then 1. At
            // count 1 the delta becomes 0, so any children of a node at that level would land on
            // the node's own row.
            int rowDelta = count / 2;

            VisualizeNode(info, bracketsGrid, node.Left, row - rowDelta, col - 2, count / 2, false, allowSwap, showPopup);
            VisualizeNode(info, bracketsGrid, node.Right, row + rowDelta, col - 2, count / 2, true, allowSwap, showPopup);

            var bml = new Grid();
            bml.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            bml.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            bml.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // Vertical connectors join this node's row to each existing child's row. The order
            // label is added only when both children exist, that is, for an actual pair.
            if (node.Left != null)
                AddLeftConnectorLine(bracketsGrid, row, col, rowDelta);

            if (node.Right != null)
                AddRightConnectorLine(bracketsGrid, row, col, rowDelta);


            if (node.Left != null && node.Right != null)
            {
                AddPairtOrderInfo(bracketsGrid, node, row, col);
            }

        }

        /// <summary>
        /// Vertical line in the node's column, starting at the left child's row and spanning
        /// rowDelta rows, with a minimum of 1. For example, rowDelta 4 covers rows row-4 to row-1.
        /// The top margin of 15 starts the line inside the child's row, and the right margin of 60
        /// pulls it left of the column centre.
        /// </summary>
        private void AddLeftConnectorLine(Grid bracketsGrid, int row, int col, int rowDelta)
        {
            var borderToAdd = new Border()
            {
                BorderThickness = new Thickness(1d),
                Width = 1d,
                Margin = new Thickness(0, 15, 60, 0),
                BorderBrush = new SolidColorBrush(Colors.LightGray),
                HorizontalAlignment = HorizontalAlignment.Center
            };



            Grid.SetRow(borderToAdd, row - rowDelta);
            Grid.SetColumn(borderToAdd, col);
            Grid.SetRowSpan(borderToAdd, (rowDelta - 1) <= 0 ? 1 : rowDelta);


            bracketsGrid.Children.Add(borderToAdd);
        }

        /// <summary>
        /// Mirror of the left connector. It starts one row below this node and spans rowDelta rows
        /// downward, with a minimum of 1; rowDelta 4 covers rows row+1 to row+4. The bottom margin
        /// of 15 stops it short of the last row's bottom edge.
        /// </summary>
        private void AddRightConnectorLine(Grid bracketsGrid, int row, int col, int rowDelta)
        {
            var borderToAdd = new Border()
            {
                BorderThickness = new Thickness(1d),
                Width = 1d,
                Margin = new Thickness(0, 0, 60, 15),
                BorderBrush = new SolidColorBrush(Colors.LightGray),
                HorizontalAlignment = HorizontalAlignment.Center
            };

            Grid.SetRow(borderToAdd, row + 1);
            Grid.SetColumn(borderToAdd, col);
            Grid.SetRowSpan(borderToAdd, (rowDelta - 1) <= 0 ? 1 : rowDelta);


            bracketsGrid.Children.Add(borderToAdd);
        }

        /// <summary>
        /// Adds a label with the pair's fight order in the column between the children and the
        /// node. Example: area 2 with UseAreaLetter on and order 5 shows the area's letter, a
        /// hyphen and 5. If NodesOrderByArea maps 2 to false, "?" replaces the 5. Areas missing
        /// from the dictionary, or a null dictionary, show the real order.
        /// </summary>
        private void AddPairtOrderInfo(Grid bracketsGrid, TournamentPair node, int row, int col)
        {
            var shownOrder = _nodesOrderByArea != null && _nodesOrderByArea.ContainsKey(_area) && !_nodesOrderByArea[_area] ? "?" : node.Order.ToString();

            var order = _useAreaLetter ? StringHelper.NumberToLetter(_area) + "-" + shownOrder : shownOrder;

            var orderTb = new TextBlock()
            {
                Text = order,
                FontSize = 14,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.SemiBold,
            };

            var orderBorder = new Border()
            {
                Padding = new Thickness(2),

                Height = 24,

                BorderBrush = new SolidColorBrush(Colors.Gray),
                Child = orderTb,
                Margin = new Thickness(4)
            };

            Grid.SetRow(orderBorder, row);
            Grid.SetColumn(orderBorder, col - 1);

            bracketsGrid.Children.Add(orderBorder);
        }

        /// <summary>
        /// Returns the round label for a depth counted from the root. Depth 0 is the winner, depth
        /// 1 the final, and deeper levels a fraction of the final whose denominator is 2^depth/2.
        /// So depth 2 gives 1/2 and depth 3 gives 1/4.
        /// </summary>
        private string GeRoundDescription(int depth)
        {
            if (depth == 0)
            {
                return "победитель";
            }
            if (depth == 1)
            {
                return "финал";
            }

            return "1/" + (Math.Pow(2, depth) / 2) + " финала";
        }

        /// <summary>
        /// Adds a spacer, then the label, both docked right. Docking right places each later child
        /// to the left of the earlier ones, so every spacer ends up between its own label and the
        /// previous label.
        /// </summary>
        private static void AddTopRoundDescription(DockPanel headerDockPanel, int width, string text, bool isFirst)
        {
            Border border = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Colors.Lavender),
                Background = new SolidColorBrush(Colors.GhostWhite),

                Width = width,
                HorizontalAlignment = HorizontalAlignment.Center,

                Margin = new Thickness(1),
                Padding = new Thickness(1),
            };

            TextBlock tb = new TextBlock()
            {
                Text = text,
                FontWeight = FontWeights.SemiBold,
                FontSize = 11,
                Foreground = new SolidColorBrush(Colors.DarkSlateGray),
                HorizontalAlignment = HorizontalAlignment.Center
            };

            border.Child = tb;

            DockPanel.SetDock(border, Dock.Right);


            var spliter = new Border() { Width = (isFirst ? 0 : 37) };
            DockPanel.SetDock(spliter, Dock.Right);


            headerDockPanel?.Children.Add(spliter);
            headerDockPanel.Children.Add(border);
        }

        #endregion

        #region Interaction


        /// <summary>
        /// Raises Tap only when the pair has two children that both carry a person id, meaning both
        /// opponents are known. Otherwise the method returns with the event left unhandled.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            TournamentPair pair = (sender as Button)?.Tag as TournamentPair;

            if (pair == null) return;


            if (pair.Left == null || pair.Left != null && pair.Left.PersonId.Equals(Guid.Empty) || pair.Right == null || pair.Right != null && pair.Right.PersonId.Equals(Guid.Empty))
            {
                e.Handled = false;
                return;
            }

            RaiseTapEvent(pair);
        }


        /// <summary>
        /// Выделяет области
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_MouseOver(object sender, RoutedEventArgs e)
        {
            // Execution-mode hover: opens the popup for the hovered sportsman and highlights every
            // button that shows the same person.
            Button btn = sender as Button;

            if (btn == null) return;

            TournamentPair pair = btn?.Tag as TournamentPair;

            var id = pair?.PersonId;

            // For a placed sportsman, the shared popup is anchored below this button's border and
            // filled from the sportsman list before it opens.
            if (id != Guid.Empty)
            {
                _popup.PlacementTarget = btn.Parent as UIElement;
                _popup.Placement = PlacementMode.Bottom;
                _popup.ToolTip.BorderThickness = new Thickness(1);
                _popup.ToolTip.BorderBrush = new SolidColorBrush(Colors.Gray);
                SetPopupData(id);
                _popup.IsOpen = true;
            }

            // Collects the border around every button in this control whose pair has the same
            // person id, so a sportsman's whole path through the rounds lights up together. The
            // visual tree is walked again on every hover.
            var source = FindVisualChildren<Button>(this)
                .Select(b => new { btn = b, personId = (b.Tag as TournamentPair)?.PersonId })
                .Where(a => a.personId == id)
                .Select(a => a.btn.Parent)
                .OfType<Border>();


            foreach (Border border in source)
            {
                // The hand cursor appears only when the hovered node has both children, where a
                // click can pick a winner. The cursor is set inside the loop, so with no matching
                // borders it is left as it was.
                if (pair?.Left != null && pair?.Right != null)
                {//not last round => winner is not selected yet
                    Mouse.OverrideCursor = Cursors.Hand;
                }

                // Highlighting is skipped when the id is empty, so unfilled slots that share
                // Guid.Empty are not lit up together.
                if (id != Guid.Empty) border.BorderBrush = new SolidColorBrush(Colors.BlueViolet);
                if (id != Guid.Empty) border.Background = new SolidColorBrush(Colors.Gold);
            }
        }

        /// <summary>
        /// Выделяет области
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_MouseLeave(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn == null) return;

            TournamentPair pair = btn?.Tag as TournamentPair;

            var id = pair?.PersonId;

            _popup.IsOpen = false;

            // Undoes the hover highlight on the same set of buttons, using the two brushes that
            // VisualizeNode stored in each border's Tag.
            var source = FindVisualChildren<Button>(this)
                .Select(b => new { btn = b, personId = (b.Tag as TournamentPair)?.PersonId })
                .Where(a => a.personId == id)
                .Select(a => a.btn);


            foreach (Button button in source)
            {

                if (button.Parent is Border border)
                {

                    var colors = (SolidColorBrush[])border.Tag;
                    var unhoveredBackground = colors[0];
                    var unhoveredBorderBrush = colors[1];

                    border.Background = unhoveredBackground;
                    border.BorderBrush = unhoveredBorderBrush;
                    Mouse.OverrideCursor = null;
                }

            }
        }

        private void button_MouseOverNonExecutable(object sender, RoutedEventArgs e)
        {
            // Hover outside execution mode shows the same popup. The hand cursor marks a leaf
            // whose parent has no person yet, which is exactly the kind of slot Btn_Click accepts
            // for swapping.
            Button btn = sender as Button;

            if (btn == null) return;

            TournamentPair pair = btn?.Tag as TournamentPair;

            var id = pair?.PersonId;


            if (id != Guid.Empty)
            {
                _popup.PlacementTarget = btn.Parent as UIElement;
                _popup.Placement = PlacementMode.Bottom;
                _popup.ToolTip.BorderThickness = new Thickness(1);
                _popup.ToolTip.BorderBrush = new SolidColorBrush(Colors.Gray);
                SetPopupData(id);
                _popup.IsOpen = true;
            }

            if (pair != null && pair.Left == null && pair.Right == null && pair.Parent != null && pair.Parent.PersonId == Guid.Empty)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void button_MouseLeaveNonExecutable(object sender, RoutedEventArgs e)
        {
            // Closes the shared popup and clears the cursor override, so elements control the
            // cursor again.
            _popup.IsOpen = false;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Walks the visual tree lazily and depth-first. Each child is yielded before its own
        /// descendants, matches nested inside other matches are returned too, and a null root
        /// yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the sportsman by id in the cached BracketsInfo. It fills the popup with name,
        /// the age followed by the text GlobalHelper.GetAgeString returns for it, weight, team,
        /// rank and coach. When there is no id, no list or no match, it returns false and leaves
        /// the popup contents unchanged.
        /// </summary>
        private bool SetPopupData(Guid? id)
        {
            if (id != null && _bracketsInfo?.SportsmenInfo != null)
            {
                //Find info by personId
                var personData = _bracketsInfo.SportsmenInfo.FirstOrDefault(p => p.Id.Equals(id));

                if (personData != null)
                {
                    _popup.SetData(personData.Name, personData.Age + " " + GlobalHelper.GetAgeString(Convert.ToInt32(personData.Age)), personData.Weight, personData.Team, personData.Rang, personData.Coach);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A node that already has a person stays enabled. An empty node is enabled only when both
        /// children exist and both have persons, so only pairs ready to be decided can be clicked;
        /// for example, a final with one undecided semifinal stays disabled.
        /// </summary>
        private bool SetEnabledProperty(Button btn, TournamentPair node)
        {
            if (node.PersonId.Equals(Guid.Empty))
            {
                if (node.Left == null ||
                    node.Left != null && node.Left.PersonId.Equals(Guid.Empty) ||
                    node.Right == null ||
                    node.Right != null && node.Right.PersonId.Equals(Guid.Empty))
                {
                    return false;
                }
            }
            return true;
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // Swap selection: only leaves whose parent has no person yet can be toggled. The first
            // two distinct slots are added and tinted blue. Clicking a selected slot removes it,
            // and a third new slot is ignored while two are held. Example: clicking A, B, C and
            // then A leaves only B selected. Swap is raised after every click with the current
            // keys.
            Button btn = sender as Button;

            if (btn == null) return;

            TournamentPair pair = btn?.Tag as TournamentPair;

            var id = pair?.PersonId;



            if (pair != null && pair.Left == null && pair.Right == null && pair.Parent != null && pair.Parent.PersonId == Guid.Empty)
            {
                var border = btn.Parent as Border;

                // The selection is keyed by person id, so the same person can be held only once,
                // even if several buttons show that person.
                if (toSwapSource.Count < 2 && !toSwapSource.ContainsKey(id.Value))
                {
                    //если массиве меньше 2-_х элементов ничего делать не нужно, просто добавляем эл-т в массив
                    toSwapSource.Add(id.Value, btn);
                    border.Background = new SolidColorBrush(Colors.LightSkyBlue);
                    border.BorderBrush = new SolidColorBrush(Colors.DodgerBlue);
                    border.BorderThickness = new Thickness(1);
                }
                else if (toSwapSource.ContainsKey(id.Value))
                {
                    //если такой эл-т существует, удаляем его
                    toSwapSource.Remove(id.Value);
                    // Restores the transparent background and gray border that VisualizeNode gives
                    // a border outside execution mode.
                    border.Background = new SolidColorBrush(Colors.Transparent);
                    border.BorderBrush = new SolidColorBrush(Colors.Gray);

                    border.BorderThickness = new Thickness(1);
                }
            }


            //Handle swap event
            RaiseSwapEvent(toSwapSource.Keys.ToList());
        }

        private void Btn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sets the cursor from the same swappable-slot test as the other non-execution
            // handlers: a hand for a leaf whose parent has no person, an arrow otherwise.
            Button btn = sender as Button;

            if (btn == null) return;

            TournamentPair pair = btn?.Tag as TournamentPair;


            if (pair != null && pair.Left == null && pair.Right == null && pair.Parent.PersonId == Guid.Empty)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void TabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion
    }
}
