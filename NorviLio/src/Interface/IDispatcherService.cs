/*
 * Declares one member, Invoke, which takes an action for the implementation to run.
 */
using System;

namespace NorviLio.Interface
{
    public interface IDispatcherService
    {
        void Invoke(Action action);
    }
}
