using System;
using System.Threading;

namespace Sdmt
{
    /// <summary>
    /// Runs an action repeatedly on a background thread until Stop is called; only one thread is
    /// kept per instance.
    /// </summary>
    public class ThreadRunner
    {
        private Thread _thread;
        private bool _isRunning;

        public void Start( Action toDoAction)
        {
            // Starting while a loop is alive stops the old one first, so two loops never share
            // _isRunning.
            if (_thread != null && _thread.IsAlive)
            {
                Stop();
            }

            _isRunning = true;
            _thread = new Thread( () =>
            {
                // The flag is checked only between iterations, so a long action finishes its pass.
                while (_isRunning)
                {
                    toDoAction.Invoke();
                }
            });

            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Stop()
        {
            _isRunning = false;
            if (_thread != null && _thread.IsAlive)
            {
                // Thread.Abort is not supported on .NET; the loop ends after its current pass.
                // Waits at most one second for it, then returns regardless.
                _thread.Join(new TimeSpan(0, 0, 1));
            }
        }

        public bool ThreadIsRunning => _isRunning;
    }
}
