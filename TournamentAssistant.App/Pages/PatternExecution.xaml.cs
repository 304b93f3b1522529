/*
 * Code-behind for the tournament execution page, driven by a PatternExecutionViewModel
 * DataContext. The constructor fixes the thread culture and lets the view model ask the categories
 * grid to scroll to its highlighted item. Navigation with a fragment loads the categories of the
 * area number in the fragment, while plain navigation reloads the whole view model. Bracket taps
 * open the view model's execution form, a slider zooms the bracket, and wheel input over the grid
 * scrolls the outer page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using TournamentAssistant.App.Content;
using TournamentAssistant.App.ViewModel;
using TournamentAssistant.Core.Models;
using System.Windows.Input;

namespace TournamentAssistant.App.Pages
{
    /// <summary>
    /// Interaction logic for PatternExecution.xaml
    /// 
    /// Контент Выполнение турнира
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class PatternExecution : UserControl, IContent
    {
        // ----------------------------------------------------------------------------------------------------
        // МЕТОДЫ
        // ----------------------------------------------------------------------------------------------------

        /// <summary>
        /// Контент страницы PatternExecution
        /// Стадия 2 - Выполнение турнира
        /// </summary>
        public PatternExecution()
        {
            InitializeComponent();
            // A CultureInfo stored in the application properties under "CurrentCulture" wins; any
            // other value, or none, falls back to ru-RU for both formatting and UI resources on
            // this thread.
            if (Application.Current.Properties["CurrentCulture"] 
                is CultureInfo calture) {
                Thread.CurrentThread.CurrentCulture = calture;
                Thread.CurrentThread.CurrentUICulture = calture;
            } else {
                Thread.CurrentThread.CurrentCulture
                    = new CultureInfo("ru-RU");
                Thread.CurrentThread.CurrentUICulture
                    = new CultureInfo("ru-RU");
            }
            // The scroll handler is attached only when the DataContext is already a
            // PatternExecutionViewModel at construction time; a DataContext assigned later gets no
            // subscription.
            if (this.DataContext is PatternExecutionViewModel viewModel) {
                viewModel.ScrollToHighlightedRequested += 
                    (s, e) => {
                        // Only an ItemsSource typed as IEnumerable<PatternCategory> is searched,
                        // and only the first item with IsHighlighted set is scrolled to; if none
                        // is highlighted, nothing scrolls.
                        var source =
                            CategoriesDg.ItemsSource as
                                IEnumerable<PatternCategory>;
                        if (source != null) {
                            var highlighted =
                                source.FirstOrDefault
                                    (item => item.IsHighlighted);
                            if (highlighted != null) {
                                CategoriesDg.ScrollIntoView(highlighted);
                            }
                        }
                    };
            }
        }

        /// <summary>
        /// Загрузка категорий области, номер которой
        /// передан во фрагменте адреса страницы
        /// </summary>
        /// <param name="e">Аргументы навигации</param>
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
          if (!(this.DataContext is PatternExecutionViewModel vm)) {
            return;
          }

            try {
                // Convert.ToInt32 maps a null fragment to 0 and throws on text that is not a
                // number or overflows Int32, so "3" loads area 3, while "0", a missing fragment
                // and "abc" all load area 1.
                int areaID = System.Convert.ToInt32(e.Fragment);
                // id области по умолчанию = 1
                if (areaID == 0) {
                    vm.LoadCategoriesForArea(1);
                } else {
                    vm.LoadCategoriesForArea(areaID);
                }
            } catch {
                vm.LoadCategoriesForArea(1);
            }
        }

        /// <summary>
        /// Уход со страницы
        /// </summary>
        /// <param name="e">Аргументы навигации (откуда и куда)</param>
        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Переход на страницу
        /// </summary>
        /// <param name="e">Аргументы навигации</param>
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // A '#' in the source means OnFragmentNavigation loads the area's categories, so the
            // full reload is skipped here; without a fragment the view model is reloaded.
            if (e.Source.ToString().Contains('#')) {
                return;
            }

            var dc = ((IViewModel) DataContext);
            dc?.ReloadViewModel();
        }

        /// <summary>
        /// Попытка уйти со страницы
        /// </summary>
        /// <param name="e">Аргументы</param>
        public void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        /// <summary>
        /// Прокрутка страницы при прокрутке грида с участниками
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive Delta means the wheel turned away from the user; each event moves the
            // outer ScrollViewer by one line, whatever the size of the delta.
            if (e.Delta > 0) {
                MainScrollViewer.LineUp();
            } else {
                MainScrollViewer.LineDown();
            }

            // Marking the event handled keeps the grid from scrolling itself, so wheel input over
            // it scrolls the page instead.
            e.Handled = true;
        }


        private void RangeBase_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double > e)
        {
            // The slider can raise ValueChanged while the XAML is still loading, before the
            // BracketControl field is assigned.
            if (BracketControl == null) {
                return;
            }
            ScaleTransform scale;
            // An existing ScaleTransform is reused; no transform, or one of another type, is
            // replaced by a 1:1 scale. LayoutTransform changes the measured size, so the
            // surrounding layout follows the zoom.
            if (!(BracketControl.LayoutTransform is ScaleTransform)) {
                scale = new ScaleTransform(1, 1);
                BracketControl.LayoutTransform = scale;
            } else {
                scale = (ScaleTransform)BracketControl.LayoutTransform;
            }

            // An animation on ScaleX or ScaleY would override the local values set below; passing
            // null removes it.
            if (scale.HasAnimatedProperties) {
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            }

            // The slider value is a percentage: 150 gives a factor of 1.5 and 50 gives 0.5,
            // applied equally on both axes.
            var newScale = e.NewValue / 100;

            scale.ScaleX = newScale;
            scale.ScaleY = newScale;
        }

        /// <summary>
        /// Нажатие на пару в турнирной сетке
        /// </summary>
        /// <param name="sender">Источник</param>
        /// <param name="e">Параметры</param>
        private void MainBracketControl_OnTap(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is PatternExecutionViewModel vm)) {
                return;
            }
            if (!(sender is PatternBracketsControl bracketControl)) {
                return;
            }
            var bracketsInfo = bracketControl.BracketsInfo;
            var selectedIndex = bracketControl.TabCtrl.SelectedIndex;
            // Only taps whose original source is a TournamentPair open the form; a pair without a
            // result gets an empty PairExecutionResult first, so the form receives a non-null one.
            if (!(e.OriginalSource is TournamentPair tournamentPair)) {  return;  }
            if (tournamentPair.PairExecutionResult == null) {
                tournamentPair.PairExecutionResult = new PairExecutionResult();
            }

            vm.OpenExecutionForm(tournamentPair, bracketsInfo, selectedIndex);
        }
        
        /// <summary>
        /// Печать турнирной сетки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPrint_OnClick(object sender, RoutedEventArgs e)
        {
            popupPrint.IsOpen = true;

            popupPrint.Closed += (senderClosed, eClosed) =>
            {

            };
        }

        private void popup_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup only when the sender is a Popup; any other sender is ignored.
            var popup = sender as System.Windows.Controls.Primitives.Popup;
            if (popup != null)
                popup.IsOpen = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            popupPrint.IsOpen = false;
        }

        private static Image GetImage(Visual target)
        {
            if (target == null)
                return null;
            
            // GetDescendantBounds covers the visual and its children; an empty result leaves width
            // and height at 0. Floor plus one rounds fractional sizes up, so 200.4 x 99.0 becomes
            // 201 x 100 pixels.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            int height = 0;
            int width = 0;
            if (bounds != Rect.Empty)
            {
                height = (int)(Math.Floor(bounds.Height) + 1);
                width = (int)(Math.Floor(bounds.Width) + 1);
            }
            RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // Drawing through a VisualBrush into a rectangle at the origin renders the target
                // at 96 DPI, where one pixel equals one device-independent unit, and drops any
                // offset of its bounds.
                VisualBrush visualBrush = new VisualBrush(target);
                drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(), bounds.Size));
            }
            rtb.Render(drawingVisual);
            
            return new Image { Source = rtb, Width = width, Height = height };
        }

        /// <summary>
        /// Сохранение изображения в файл формата JPEG
        /// </summary>
        /// <param name="image">Изображение</param>
        /// <param name="Location">Путь к файлу</param>
        private void SaveImageToJPEG(Image image, string Location)
        {
            // The bitmap takes its pixel size from the source's Width and Height and renders the
            // Image element at 100 DPI before JPEG encoding; FileMode.Create overwrites an
            // existing file at Location.
            RenderTargetBitmap downloadRTB = new RenderTargetBitmap((int)image.Source.Width, (int)image.Source.Height, 100, 100, PixelFormats.Default);
            downloadRTB.Render(image);
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(downloadRTB));
            using (FileStream fs = new FileStream(Location, FileMode.Create))
            {
                encoder.Save(fs);
                fs.Flush();
                fs.Close();
            }
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // UpdateLayout runs the layout pass at once, so the scroll to the newly selected row
            // is applied immediately.
            if (sender is DataGrid dataGrid && dataGrid.SelectedItem != null) {
                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                dataGrid.UpdateLayout();
            }
        }
    }
}
