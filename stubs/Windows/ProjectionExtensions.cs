// Stands in for the Windows platform API (WinRT projection): the projection's helpers for awaiting
// WinRT operations and for reading WinRT streams as .NET streams, in the namespaces the projection uses.
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace System
{
    /// <summary>
    /// Awaiting WinRT operations.
    /// </summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((AsyncOperation<TResult>)source).Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> source)
        {
            return ((AsyncOperationWithProgress<TResult, TProgress>)source).Task.GetAwaiter();
        }
    }
}

namespace System.IO
{
    /// <summary>
    /// WinRT streams as .NET streams.
    /// </summary>
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream)
        {
            return ((StreamAdapter)windowsRuntimeStream).AsStream();
        }
    }
}
