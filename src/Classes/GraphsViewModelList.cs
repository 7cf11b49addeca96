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
        private bool _loading;
        private int _generation;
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
        /// True from the start of a build to its end.
        /// </summary>
        public bool IsLoading => _loading;

        /// <summary>
        /// The list of the previous site is dropped at once; a build already running for it is
        /// not published, and the list is built again.
        /// </summary>
        public void Invalidate()
        {
            lock (_lock)
            {
                _isDirty = true;
                GraphsViewModels = null;
                _generation++;
            }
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
                _loading = true; // segna inizio caricamento
            }
            int generation = _generation;

            var graphsViewModels = new List<GraphsViewModel>();
            try
            {
                foreach (Test test in ReportDataSource.GetTests())
                {
                    GraphsViewModel g = new GraphsViewModel();
                    // Loaded on the UI thread, which owns the brushes and charts it builds.
                    await _dispatcher.InvokeAsync(() => g.LoadTest(test));
                    graphsViewModels.Add(g);
                }
            }
            catch (System.Exception ex)
            {
                // A build that fails publishes nothing; the next request builds again.
                Log.Wl("GraphsViewModelList.LoadDataAsync", ex);
                graphsViewModels = null;
            }

            // The list is published on the dispatcher thread under the lock, so readers see either
            // the old list or the finished new one.
            bool again = false;
            await _dispatcher.InvokeAsync(() =>
            {
                lock (_lock)
                {
                    if (generation == _generation && graphsViewModels != null)
                    {
                        GraphsViewModels = graphsViewModels;
                        _isDirty = false;
                    }
                    _loading = false;
                    again = _isDirty && graphsViewModels != null;
                }
            });
            if (again)
            {
                await LoadDataAsync();
            }

            Log.Wl($"Caricamento asincrono GraphsViewModelList terminato");
        }
    }
}
