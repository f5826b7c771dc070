// Stands in for the Windows platform API (WinRT projection): Windows.Foundation.
using System;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    /// <summary>
    /// The handler type of WinRT events.
    /// </summary>
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// A WinRT asynchronous operation; awaited or turned into a task through the projection helpers.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
    }

    /// <summary>
    /// A WinRT asynchronous operation that reports progress; awaited through the projection helpers.
    /// </summary>
    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
    }

    /// <summary>
    /// The stand-in's operations: each one is a .NET task.
    /// </summary>
    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal AsyncOperation(Task<TResult> task)
        {
            this.Task = task;
        }

        internal Task<TResult> Task { get; }
    }

    internal sealed class AsyncOperationWithProgress<TResult, TProgress> : IAsyncOperationWithProgress<TResult, TProgress>
    {
        internal AsyncOperationWithProgress(Task<TResult> task)
        {
            this.Task = task;
        }

        internal Task<TResult> Task { get; }
    }

    internal static class AsyncOperation
    {
        internal static IAsyncOperation<TResult> Run<TResult>(Func<TResult> work)
        {
            return new AsyncOperation<TResult>(Task.Run(work));
        }

        internal static IAsyncOperationWithProgress<TResult, TProgress> Run<TResult, TProgress>(Func<Task<TResult>> work)
        {
            return new AsyncOperationWithProgress<TResult, TProgress>(Task.Run(work));
        }
    }
}
