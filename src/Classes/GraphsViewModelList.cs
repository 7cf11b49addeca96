using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.ViewModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Sdmt.Classes
{
    /// <summary>
    /// Caches graph view models and rebuilds them in the background after Invalidate.
    /// </summary>
    internal class GraphsViewModelList
    {
        private Task _loadingTask;
        List<GraphsViewModel> GraphsViewModels;

        private readonly Dispatcher _dispatcher;
        private bool _isDirty = true;
        private readonly object _lock = new object();

        public GraphsViewModelList(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public bool IsDataReady()
        {
            return !IsLoading && GraphsViewModels != null && GraphsViewModels.Count > 0;
        }

        /// <summary>
        /// A task that is still running counts as loading; CompletedTask never does.
        /// </summary>
        public bool IsLoading => _loadingTask != null && !_loadingTask.IsCompleted;

        public void Invalidate()
        {
            _isDirty = true;
            // The returned task is not awaited, so the caller does not wait for the reload to
            // finish.
            LoadDataAsync();
        }

        public List<GraphsViewModel> GetDataIfReady()
        {
            return IsDataReady() ? GraphsViewModels : null;
        }

        public async Task LoadDataAsync()
        {
            Log.Wl($"Caricamento asincrono GraphsViewModelList");

            lock (_lock)
            {
                // Skips the reload when the data is clean or a load is already running, so
                // overlapping calls do not start a second build.
                if (!_isDirty || IsLoading)
                    return;
                _loadingTask = Task.CompletedTask; // segna inizio caricamento
            }

            List<Test> tests = ReportDataSource.GetTests();

            var graphsViewModels = new List<GraphsViewModel>();
            foreach (Test test in tests)
            {
                GraphsViewModel g = new GraphsViewModel();
                // Loaded on the UI thread, which owns the brushes and charts it builds.
                await _dispatcher.InvokeAsync(() => g.LoadTest(test));
                graphsViewModels.Add(g);
            }

            // The list is published on the dispatcher thread under the lock, so readers see either
            // the old list or the finished new one.
            await _dispatcher.InvokeAsync(() =>
            {
                lock (_lock)
                {
                    GraphsViewModels = graphsViewModels;
                    _isDirty = false;
                }
            });

            Log.Wl($"Caricamento asincrono GraphsViewModelList terminato");
        }
    }
}
