/*
 * Loads a report into a popup: assigning a non-empty Path starts a background job that builds the
 * report from the template at that path with the current Id and Dict, then parses the returned
 * XAML text into a FixedDocument. Loading, DocumentReady and Document change as the job runs, so
 * the view can show progress and then the document. Id and Dict are read only when the job runs,
 * so they should be assigned before Path.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Collections.Generic;
using FirstFloor.ModernUI.Windows.Controls;
using GalaSoft.MvvmLight;
using TournamentAssistant.App.Infrastracture.UI;
using TournamentAssistant.Core.Services;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.App.ViewModel
{
    public class ReportPopupViewModel : ViewModelBase
    {
        /// <summary>
        /// название окна
        /// </summary>
        private string _formTitle;
        public string FormTitle
        {
            get
            {
                return _formTitle;
            }
            set
            {
                _formTitle = value;
                RaisePropertyChanged(() => FormTitle);
            }
        }

        /// <summary>
        /// Признак загрузки
        /// </summary>
        private bool _loading;

        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                _loading = value;
                RaisePropertyChanged(() => Loading);
            }
        }

        /// статус готовности документа
        private bool _documentReady;
        public bool DocumentReady
        {
            get
            {
                return _documentReady;
            }
            set
            {
                _documentReady = value;
                RaisePropertyChanged(() => DocumentReady);
            }
        }

        private FixedDocument _document; //печатываемый документ
        /// Печатываемый документ
        public FixedDocument Document
        {
            get
            {
                return _document;
            }
            set
            {
                _document = value;
                RaisePropertyChanged(() => Document);
            }
        }
        //путь к xml-файлу шаблона
        private string _path;
        /// <summary>
        /// A non-empty value starts a load at once, before the change notification is raised; null
        /// or empty only stores the value and leaves the current Document as it is.
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                if (!string.IsNullOrEmpty(_path))
                {
                    LoadDocument();
                }
                RaisePropertyChanged(() => Path);
            }
        }
        //ид отчёта
        Guid _id = Guid.Empty;
        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        private Dictionary<string, string> _dict;
        public Dictionary<string, string> Dict
        {
            get { return _dict; }
            set
            {
                _dict = value;
                RaisePropertyChanged(() => Dict);
            }
        }

        public ReportPopupViewModel()
        {
            Loading = false;
        }

        private void LoadDocument()
        {
            // The state is reset first so the view does not show the previous report during a new
            // load.
            Document = null;
            DocumentReady = false;
            Loading = true;
            var worker = new BackgroundWorker();
            worker.DoWork += (o, ea) =>
            {
                try
                {
                    // Runs off the UI thread; Path, Id and Dict are read here, when the job runs,
                    // not when LoadDocument was called.
                    ea.Result = TournamentDocsManager.GenerateReportFromFile(Path, Id, Dict);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // The exception is handed back as the result instead of thrown, so the
                    // completion handler tells a failure from a report by its type.
                    ea.Result = ex;
                }
            };
            // BackgroundWorker raises this on the context it was started from, so a load started
            // on the UI thread updates bound properties and shows the dialog there.
            worker.RunWorkerCompleted += (o, ea) =>
            {
                Loading = false;
                try
                {
                    // A null result ends the load with Document still null and DocumentReady
                    // false, and no message is shown.
                    if (ea.Result == null)
                        return;
                    if (ea.Result is Exception error)
                    {
                        ModernDialog.ShowMessage(error.Message, "ОШИБКА", MessageBoxButton.OK);
                        return;
                    }
                    var strResult = ea.Result.ToString();
                    // The generated text must be XAML whose root is a FixedDocument, or the cast
                    // throws.
                    Document = (FixedDocument)XamlReader.Parse(strResult);
                    DocumentReady = true;
                }
                finally
                {
                    worker.Dispose();
                }
            };

            worker.RunWorkerAsync();
        }
    }
}
