/*
 * Builds a printable fight protocol in the background and exposes it to the view as a WPF
 * FixedDocument. The popup's bound properties (area, round flags, category, Path, Id) are read
 * when GenerateCommand runs LoadDocument. A BackgroundWorker passes them to
 * TournamentDocsManager.GenerateReportFromFileWithParams, which returns XAML text. The completion
 * handler parses that text into Document. Loading and DocumentReady tell the view which state it
 * is in: idle, generating, or showing a result.
 */
using FirstFloor.ModernUI.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using TournamentAssistant.App.Infrastracture.UI;
using TournamentAssistant.Core;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class FightProtocolPopupViewModel : ViewModelBase
    {
        private string _formTitle;
        private bool _loading;
        private bool _documentReady;
        private FixedDocument _document;
        private string _path;
        /// <summary>
        /// Stays Guid.Empty until something sets it; LoadDocument passes whatever value is current,
        /// without checking it.
        /// </summary>
        private Guid _id = Guid.Empty;
        /// <summary>
        /// The -1 initial value never reaches LoadDocument through this class, because the
        /// constructor replaces it with 1.
        /// </summary>
        private int _selectedArea = -1;

        /// <summary>
        /// Each round flag is passed to the report generator as a separate boolean; the constructor
        /// turns every flag on, so by default all rounds are included.
        /// </summary>
        private bool _r32;
        private bool _r16;
        private bool _r8;
        private bool _r4;
        private bool _r2;
        private bool _r1;
        private bool _rExt;
        private bool _sinlgeBracket;

        private TournamentCategory _selectedCategory;
        private bool _yearBasedAge;
        private int _tournamentYear;

        /// <summary>
        /// These are the only area numbers offered for selection; SelectedArea itself is not
        /// checked against this list.
        /// </summary>
        public int[] Areas { get; } = new int[] { 1, 2, 3, 4, 5 };

        public string FormTitle
        {
            get => _formTitle;
            set
            {
                _formTitle = value;
                RaisePropertyChanged(() => FormTitle);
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

        public bool DocumentReady
        {
            get => _documentReady;
            set
            {
                _documentReady = value;
                RaisePropertyChanged(() => DocumentReady);
            }
        }

        public FixedDocument Document
        {
            get => _document;
            set
            {
                _document = value;
                RaisePropertyChanged(() => Document);
            }
        }

        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                RaisePropertyChanged(() => Path);
            }
        }

        public Guid Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public int SelectedArea
        {
            get => _selectedArea;
            set
            {
                _selectedArea = value;
                RaisePropertyChanged(() => SelectedArea);
            }
        }

        public bool R32 { 
            get => _r32;
            set { 
                _r32 = value;
                RaisePropertyChanged(() => R32);
            }
        }

        public bool R16
        {
            get => _r16;
            set
            {
                _r16 = value;
                RaisePropertyChanged(() => R16);
            }
        }

        public bool R8
        {
            get => _r8;
            set
            {
                _r8 = value;
                RaisePropertyChanged(() => R8);
            }
        }

        public bool R4
        {
            get => _r4;
            set
            {
                _r4 = value;
                RaisePropertyChanged(() => R4);
            }
        }

        public bool R2
        {
            get => _r2;
            set
            {
                _r2 = value;
                RaisePropertyChanged(() => R2);
            }
        }

        public bool R1
        {
            get => _r1;
            set
            {
                _r1 = value;
                RaisePropertyChanged(() => R1);
            }
        }

        public bool RExt
        {
            get => _rExt;
            set
            {
                _rExt = value;
                RaisePropertyChanged(() => RExt);
            }
        }

        public bool SinlgeBracket
        {
            get => _sinlgeBracket;
            set
            {
                _sinlgeBracket = value;
                RaisePropertyChanged(() => SinlgeBracket);
            }
        }

        public TournamentCategory SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                _selectedCategory = value;
                RaisePropertyChanged(() => SelectedCategory);
            }
        }

        public bool YearBasedAge
        {
            get => _yearBasedAge;
            set
            {
                _yearBasedAge= value;
                RaisePropertyChanged(() => YearBasedAge);
            }
        }

        public int TournamentYear
        {
            get => _tournamentYear;
            set
            {
                _tournamentYear = value;
                RaisePropertyChanged(() => TournamentYear);
            }
        }


        /// <summary>
        /// Returns the very same array instance as Areas, so it holds the same five numbers and
        /// nothing else.
        /// </summary>
        public int[] AreasWithAllOption => Areas;

        public RelayCommand GenerateCommand { get; private set; }

        public FightProtocolPopupViewModel()
        {
            Loading = false;
            R32 = true;
            R16 = true;
            R8 = true;
            R4 = true;
            R2 = true;
            R1 = true;
            RExt = true;
            SelectedArea = 1;
            SinlgeBracket = false;

            // The true argument is MvvmLight's keepTargetAlive flag, so the command keeps a strong
            // reference to this view model; the command is always executable, even while a
            // generation is running.
            GenerateCommand = new RelayCommand(LoadDocument, true);
        }

        private void LoadDocument()
        {
            // Clears the previous result before starting, so the view never shows an old document
            // next to the loading indicator.
            Document = null;
            DocumentReady = false;
            Loading = true;

            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += (o, ea) =>
            {
                try
                {       
                    // The generator takes these values by position, in this exact order: area,
                    // R32, R16, R8, R4, R2, RExt, R1, then the category id, or null when no
                    // category is selected; changing the order changes what each slot means.
                    var parameters = new List<object>
                    {
                        SelectedArea,
                        R32,
                        R16,
                        R8,
                        R4,
                        R2, 
                        RExt,
                        R1,
                        SelectedCategory?.Id
                    };

                    // Path and Id are handed over exactly as set; the returned object is treated
                    // as XAML text in the completion handler.
                    ea.Result = TournamentDocsManager.GenerateReportFromFileWithParams(Path, Id, parameters.ToArray());
                }
                catch (Exception ex)
                {
                    // On failure only the message goes to the console and ea.Result stays null, so
                    // the completion handler leaves Document null and DocumentReady false, and the
                    // user sees no error.
                    Console.WriteLine(ex.Message);
                }
            };

            worker.RunWorkerCompleted += (o, ea) =>
            {
                // Cleared before parsing, so the loading state ends even when there is no result
                // or parsing throws.
                Loading = false;
                
                try
                {
                    if (ea.Result != null)
                    {
                        // Parsing happens in the completion handler, which WPF runs on the UI
                        // thread that started the worker, so the FixedDocument is created on the
                        // thread the view uses; a parse or cast error is not caught here.
                        Document = (FixedDocument)XamlReader.Parse(ea.Result.ToString());
                        DocumentReady = true;
                    }
                }
                finally
                {
                    // The finally block disposes the worker even when parsing throws; the
                    // exception still propagates afterwards.
                    worker.Dispose();
                }
            };

            worker.RunWorkerAsync();
        }
    }
}
