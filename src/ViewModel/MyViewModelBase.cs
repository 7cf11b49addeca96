using System.Windows.Threading;
using log4net;
using Sdmt.Interface;
using Sdmt.Model;
using Sdmt.Utility;
using Sdmt.Web.Historical.Fdsn;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// Base class for the view models.
    /// It is also responsable of instantiating common services
    /// </summary>
    public class MyViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        protected readonly Dispatcher _dispatcher;
        protected readonly ILog _logger;
        protected readonly IDataRepository _dataRepository;

        protected readonly FdsnWebClient _fdsnWebClient;

        // added in order to get the same processed data as in main form
        protected readonly SignalTypeProcessor _signalTypeProcessor;

        public MyViewModelBase()
        {
            // CurrentDispatcher belongs to the thread running the constructor, so view models must
            // be created on the UI thread for _dispatcher to marshal work there.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _logger = LoggingHelper.getLogger(GetType());
            _dataRepository = new PhpFileDataRepository();
            _fdsnWebClient = new FdsnWebClient();
           // The cast requires _dataRepository to be a PhpFileDataRepository, so replacing the
           // repository created above with another IDataRepository type makes this constructor
           // throw InvalidCastException.
           _signalTypeProcessor = new SignalTypeProcessor((PhpFileDataRepository)_dataRepository);
        }
    }
}
