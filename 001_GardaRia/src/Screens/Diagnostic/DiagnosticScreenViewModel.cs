using GardaRia.Adapters.Diagnostic;
using MetroLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GardaRia.Screens.Diagnostic
{
    public sealed class DiagnosticScreenViewModel : ViewModelBase
    {
        /// <summary>
        /// Built once in the constructor, with one item per examiner entry in the locator's order;
        /// each run resets and rechecks these same items.
        /// </summary>
        public readonly IList<DiagnosticItemViewModel> _itemsSource;
        private ICommand _refreshCommand;
        private readonly ILogger _logger = LogManagerFactory.DefaultLogManager.GetLogger<DiagnosticScreenViewModel>();
        /// <summary>
        /// Non-null while a run is in progress, so it serves both as the running flag and as the
        /// handle that StopAsync cancels.
        /// </summary>
        private CancellationTokenSource _cancellationSource;

        public DiagnosticScreenViewModel(IDiagnosticAdapterLocator diagnosticAdapterLocator)
        {
            Title = "Diagnostic";
            _itemsSource = diagnosticAdapterLocator.Examiners
                .Select((entry) => new DiagnosticItemViewModel(entry.Examiner, entry.Name))
                .ToList();
        }

        #region props

        public string Title
        {
            get => GetValue<string>();
            private set => SetValue(value);
        }

        public IList<DiagnosticItemViewModel> ItemsSource => _itemsSource;

        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () => await RestartAsync()));

        public bool IsDiagnosticRunning => _cancellationSource != null;

        #endregion

        #region methods

        /// <summary>
        /// While a run is in progress this returns a completed task without starting another run;
        /// it only clears IsBusy.
        /// </summary>
        private Task RestartAsync()
        {
            if (IsDiagnosticRunning)
            {
                IsBusy = false;
                return Task.FromResult(false);
            }
            return StartAsync();
        }

        /// <summary>
        /// Every item is reset before any check starts. Items are then checked one at a time in
        /// list order, and each check is awaited before the next begins.
        /// </summary>
        public async Task StartAsync()
        {
            IsBusy = true;
            // Kept in a local as well as the field, so the end of the method can tell whether the
            // field still holds this run's source.
            var cancellationSource = _cancellationSource = new CancellationTokenSource();
            Title = "Diagnostic";

            foreach (var examiner in ItemsSource)
                examiner.Reset();

            try
            {
                // Only failed results are counted. For example, three items with one failed and
                // one unknown give the title "Failed: 1".
                int failedCount = 0;

                foreach (var examiner in ItemsSource)
                {
                    await examiner.CheckAsync(cancellationSource.Token);

                    if (examiner.Result.IsOk)
                    {
                        _logger.Info($"{examiner.Title} passed");
                    }
                    else if (examiner.Result.IsFailed)
                    {
                        failedCount++;
                        _logger.Warn($"{examiner.Title} failed; error message: \"{examiner.Result.Message}\"");
                    }
                    else
                    {
                        _logger.Info($"{examiner.Title} result is unknow");
                    }
                }

                // Reached only if every check finishes; an OperationCanceledException skips this,
                // so the title stays "Diagnostic".
                Title = failedCount > 0 ? $"Failed: {failedCount}" : "All passed";
            }
            catch (OperationCanceledException)
            {
                _logger.Debug("Diagnostic was canelled");
            }

            // Cleared after both a normal finish and a cancellation, so the refresh command can
            // start a new run; a run started since then keeps its own. Any exception other than
            // OperationCanceledException skips this, leaving IsDiagnosticRunning true.
            if (_cancellationSource == cancellationSource)
            {
                _cancellationSource = null;
                IsBusy = false;
            }
        }

        public Task StopAsync()
        {
            // This only signals the token and returns at once, without waiting. The running
            // StartAsync clears the field and IsBusy once a check throws
            // OperationCanceledException.
            _cancellationSource?.Cancel();
            return Task.FromResult(true);
        }

        #endregion
    }
}
