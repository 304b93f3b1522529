/*
 * Loads a tournament's statistics from TournamentService on a BackgroundWorker and exposes them as
 * TournamentStat for binding. Loading and ProgressMessage are set during the fetch. Both the
 * constructor and ReloadViewModel take the id from the application's "TournamentId" property and
 * start the same load.
 */
using GalaSoft.MvvmLight;
using System;
using System.ComponentModel;
using System.Windows;
using TournamentAssistant.Core.Models;
using TournamentAssistant.Core.Services;

namespace TournamentAssistant.App.ViewModel
{
    public class TournamentStatisticsFormViewModel : ViewModelBase, IViewModel
    {
        private bool _loading;

        private string _progressMessage;

        private string _tournamentName;

        private TournamentStatistics _tournamentStat;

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

        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                _progressMessage = value;
                RaisePropertyChanged(() => ProgressMessage);
            }
        }

        public string TournamentName
        {
            get
            {
                // Strips line breaks on read, so a stored "Cup\r\nFinal" is shown as "CupFinal".
                // The setter keeps the raw value.
                return _tournamentName.Replace("\n", "").Replace("\r", "");
            }
            set
            {
                _tournamentName = value;
                RaisePropertyChanged(() => TournamentName);
            }
        }

        public Guid TournamentId { get; set; }

        public TournamentStatistics TournamentStat
        {
            get
            {
                return _tournamentStat;
            }
            set
            {
                _tournamentStat = value;
                RaisePropertyChanged(() => TournamentStat);
            }
        }

        /// <summary>
        /// Starts the fetch immediately, so the statistics begin loading as soon as the view model
        /// is created.
        /// </summary>
        public TournamentStatisticsFormViewModel()
        {
            var tournamentId = (Guid)System.Windows.Application.Current.Properties["TournamentId"];
            if (TournamentId != Guid.Empty)
            {
                tournamentId = TournamentId;
            }

            LoadTournamentStatistics(tournamentId);
        }

        public void ReloadViewModel()
        {
            var tournamentId = (Guid)System.Windows.Application.Current.Properties["TournamentId"];
            LoadTournamentStatistics(tournamentId);
        }

        /// <summary>
        /// Sets the busy state on the calling thread, then does the service call on a worker
        /// thread.
        /// </summary>
        private void LoadTournamentStatistics(Guid id)
        {
            Loading = true;
            ProgressMessage = "Подождите Идет сбор статистики по турниру";

            var worker = new BackgroundWorker();
            worker.DoWork += (o, ea) =>
            {
                try
                {
                    ea.Result = TournamentService.GetTournamentStatistics(id);
                }
                catch (Exception exp)
                {
                    // A failure stores the exception as the result. The completion handler assigns
                    // TournamentStat only when the result is a TournamentStatistics, so after an
                    // error the previous statistics stay in place.
                    ea.Result = exp;
                }
            };

            worker.RunWorkerCompleted += (o, ea) =>
            {
                if (ea.Result is TournamentStatistics tournamentStatistics)
                {
                    TournamentStat = tournamentStatistics;
                }

                Loading = false;
                ProgressMessage = string.Empty;
                // The worker is disposed from its own completion handler, after the busy state has
                // been cleared.
                worker.Dispose();
            };

            worker.RunWorkerAsync();


        }
    }
}
