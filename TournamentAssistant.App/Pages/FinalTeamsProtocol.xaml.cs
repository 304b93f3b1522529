/*
 * Code-behind for the page with the final protocol extract: arriving at the page reloads its
 * IViewModel DataContext, and the export button turns the DocumentViewer's paginated document into
 * a PDF file. The export first serializes the pages as XPS into a package held in a MemoryStream.
 * It then rewinds that stream and hands it to the PdfSharp converter, which writes to the file
 * picked in a save dialog.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Microsoft.Win32;
using PdfSharp.Xps;
using TournamentAssistant.App.ViewModel;


namespace TournamentAssistant.App.Pages
{
    /// <summary>
    /// Логика взаимодействия для FinalTeamsProtocol.xaml
    /// Выписка из итогового протокола - страница отчета
    /// </summary>
    public partial class FinalTeamsProtocol : IContent
    {
        // ----------------------------------------------------------------------------------------------------
        // МЕТОДЫ
        // ----------------------------------------------------------------------------------------------------

        public FinalTeamsProtocol()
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
            var dc = ((IViewModel)DataContext);
            // Called on each navigation to the page, so the shown data follows the view model's
            // current state; without a DataContext nothing is reloaded.
            dc?.ReloadViewModel();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }

        /// <summary>
        /// Скачивание выписки из итогового протокола формата .pdf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportToPdfBtn_OnClick(object sender, RoutedEventArgs e)
        {
            ExportToPdf(DocumentViewer, "ВЫПИСКА ИЗ ИТОГОВОГО ПРОТОКОЛА");
        }

        private void ExportToPdf(DocumentViewer viewer, string fileName)
        {
            var dialog = new SaveFileDialog
            {
                Filter = "PDF files(*.pdf)|*.pdf",
                FileName = fileName
            };

            // Anything other than an explicit true from the dialog, such as Cancel or a closed
            // window, aborts before any stream is created.
            if (dialog.ShowDialog() != true) return;

            using (var memoryStream = new MemoryStream())
            {
                // FileMode.Create on a fresh MemoryStream starts an empty package; it is complete
                // only once the package is disposed at the end of this using.
                using (var package = Package.Open(memoryStream, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(package, CompressionOption.Maximum))
                    {
                        var xpsSm = new System.Windows.Xps.Serialization.XpsSerializationManager(new System.Windows.Xps.Serialization.XpsPackagingPolicy(xpsDocument), false);
                        var paginator = viewer.Document.DocumentPaginator;

                        // A PageCount of zero skips both serialization and Commit, leaving the
                        // package without pages.
                        if (paginator.PageCount > 0)
                        {
                            xpsSm.SaveAsXaml(paginator);
                            xpsSm.Commit();
                        }
                    }
                }

                memoryStream.Position = 0;

                try
                {
                    // FileMode.Create replaces any existing file with the chosen name; a failure
                    // to open it or to convert lands in the catch and shows an error message
                    // instead of propagating.
                    using (var pdfStream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                    {
                        XpsConverter.Convert(memoryStream, pdfStream, true);
                    }
                }
                catch (Exception)
                {
                    ModernDialog.ShowMessage("Не удалось сохранить документ!", "ОШИБКА", MessageBoxButton.OK);
                }
            }
        }

    }
}
