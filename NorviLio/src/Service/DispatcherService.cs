/*
 * Runs an action synchronously on the WPF application's UI dispatcher, doing nothing for a null
 * action or when no application exists.
 */
using System;
using System.Windows;
using NorviLio.Interface;

namespace NorviLio.Service
{
    public class DispatcherService : IDispatcherService
    {
        public void Invoke(Action action)
        {
            if (action != null)
            {
                Application.Current?.Dispatcher.Invoke(action);
            }
        }
    }
}
