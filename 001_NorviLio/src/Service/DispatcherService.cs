using System;
using System.Windows.Threading;
using NorviLio.Interface;

namespace NorviLio.Service
{
    public class DispatcherService : IDispatcherService
    {
        public void Invoke(Action action)
        {
            if (action != null)
            {
                Dispatcher.CurrentDispatcher.Invoke(action);
            }
        }
    }
}
