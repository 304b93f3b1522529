/*
 * Shows a report in a DocumentViewer, reloads the view model on every visit and exports the shown
 * document to PDF. The export serializes the paginator into an XPS package held in a MemoryStream,
 * closes the package, rewinds the stream, then lets PdfSharp's XpsConverter write the chosen file.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using PdfSharp.Xps;
using TournamentAssistant.App.ViewModel;

namespace TournamentAssistant.App.Pages.Stage3
{
    /// <summary>
    /// The teams' medal ranking, shown when the tournament is finished.
    /// </summary>
    public partial class TeamsResultReport : IContent
    {
        public TeamsResultReport()
        {
            InitializeComponent();
        }

        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            ((IViewModel)DataContext)?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        /// <summary>
        /// Rejects typed text that contains any non-digit by marking it handled: "7" gets through,
        /// while "7a" or "-" does not.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            e.Handled = Regex.IsMatch(e.Text, "[^0-9]+");
        }

        /// <summary>
        /// Writes the document to an in-memory XPS package and converts that to PDF.
        /// </summary>
        private void ExportToPdfBtn_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "PDF files(*.pdf)|*.pdf", FileName = "КОМАНДНЫЙ РЕЗУЛЬТАТ" };

            // Because of short-circuit order, no dialog opens when there is no document. A
            // cancelled dialog returns false or null, hence the != true test.
            if (DocumentViewer.Document == null || dialog.ShowDialog() != true) return;

            using (var memoryStream = new MemoryStream())
            {
                // These inner usings dispose the package before the stream is rewound, which
                // flushes the finished XPS parts into memoryStream.
                using (var package = Package.Open(memoryStream, FileMode.Create, FileAccess.ReadWrite))
                using (var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(package, CompressionOption.Maximum))
                {
                    // Passing false turns batch mode off, so SaveAsXaml serializes the whole
                    // paginator in one call.
                    var xpsSm = new System.Windows.Xps.Serialization.XpsSerializationManager(new System.Windows.Xps.Serialization.XpsPackagingPolicy(xpsDocument), false);
                    xpsSm.SaveAsXaml(DocumentViewer.Document.DocumentPaginator);
                    xpsSm.Commit();
                }

                // After writing, the position sits at the end of the stream, and the converter
                // must read from the start.
                memoryStream.Position = 0;

                try
                {
                    using (var pdfStream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                    {
                        XpsConverter.Convert(memoryStream, pdfStream, true);
                    }
                }
                catch (Exception)
                {
                    // Only failures in opening the file or converting land here; errors while
                    // building the XPS happen outside this try and propagate.
                    ModernDialog.ShowMessage("Не удалось сохранить документ!", "ОШИБКА", MessageBoxButton.OK);
                }
            }
        }
    }
}
