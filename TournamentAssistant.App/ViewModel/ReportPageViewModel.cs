using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using GalaSoft.MvvmLight;
using TournamentAssistant.App.Infrastracture.UI;
using TournamentAssistant.Core.Helpers.Extensions;
using TournamentAssistant.Core.Reporting;
using TournamentAssistant.Core.Reporting.Models;

namespace TournamentAssistant.App.ViewModel
{
    /// <summary>
    /// View model of a report page (Winners, FinalTeamsProtocol, ...): builds the document of
    /// Assets\Templates\default\{Definition}ReportDefinition.xml for the current tournament, with
    /// the signatures and stamp under every page, and exposes it as Document.
    /// </summary>
    public class ReportPageViewModel : ViewModelBase, IViewModel
    {
        private const string SignaturesFooterPath = "Assets\\Templates\\default\\SignaturesFooterTemplate.xml";

        private FixedDocument _document;
        private bool _loading;

        public string Definition { get; set; }

        public FixedDocument Document
        {
            get => _document;
            set
            {
                _document = value;
                RaisePropertyChanged(() => Document);
            }
        }

        public bool Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }

        /// <summary>
        /// Positional parameters of the definition's data method after the tournament id.
        /// </summary>
        protected virtual object[] Parameters => new object[0];

        public async void ReloadViewModel()
        {
            if (!(Application.Current?.Properties["TournamentId"] is Guid id))
            {
                return;
            }

            var path = $"Assets\\Templates\\default\\{Definition}ReportDefinition.xml";
            var parameters = Parameters;
            Loading = true;

            try
            {
                var (xaml, signs) = await Task.Run(() => (TournamentDocsManager.GenerateReportFromFileWithParams(path, id, parameters), GetSigns(id)));
                // The document belongs to the UI thread, so it is parsed here.
                var document = (FixedDocument)XamlReader.Parse(xaml);

                if (signs != null)
                {
                    document.AddFooterFromTemplateFile(SignaturesFooterPath, signs);
                }

                Document = document;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        private static ReportSignsModel GetSigns(Guid id)
        {
            try
            {
                return ReportManager.GetReportSignsModel(id);
            }
            catch (Exception e)
            {
                // A tournament without a chief judge or secretary title has no signatures.
                Console.WriteLine(e.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// A report page ranked by medals, whose gold, silver and bronze factors the user edits;
    /// changing one rebuilds the document.
    /// </summary>
    public class MedalsReportViewModel : ReportPageViewModel
    {
        private string _goldFactor = "10";
        private string _silverFactor = "5";
        private string _bronzeFactor = "1";

        public string GoldFactor
        {
            get => _goldFactor;
            set => SetFactor(ref _goldFactor, value);
        }

        public string SilverFactor
        {
            get => _silverFactor;
            set => SetFactor(ref _silverFactor, value);
        }

        public string BronzeFactor
        {
            get => _bronzeFactor;
            set => SetFactor(ref _bronzeFactor, value);
        }

        protected override object[] Parameters => new object[] { GoldFactor, SilverFactor, BronzeFactor };

        private void SetFactor(ref string factor, string value)
        {
            if (factor == value || !int.TryParse(value, out _))
            {
                return;
            }

            factor = value;
            ReloadViewModel();
        }
    }
}
