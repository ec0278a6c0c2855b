// Stand-in for the WinRT Windows.Foundation types NorviLio meets and for the Task-to-WinRT adapter
// (System.WindowsRuntimeSystemExtensions.AsAsyncAction).
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncAction
    {
        void Cancel();
    }

    internal class TaskAsyncAction : IAsyncAction
    {
        /// <summary>A Task made into an action can't be cancelled through it: the call is accepted.</summary>
        public void Cancel()
        {
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static IAsyncAction AsAsyncAction(this Task source)
        {
            return new TaskAsyncAction();
        }
    }
}
