// Stand-in for the Windows Runtime's URI launcher (Windows.System.Launcher), which is not
// served for net48 and cannot run under Mono. It does what the Windows shell does with a URI:
// it starts the handler registered for the URI's scheme, here the program named like the
// scheme found on PATH, with the URI as its only argument.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();
    }
}

namespace Windows.System
{
    public class LauncherOptions
    {
        public bool IgnoreAppUriHandlers { get; set; }
    }

    public static class Launcher
    {
        /// <summary>
        /// Answers false when no program is named like the URI's scheme; else true once the
        /// handler has started.
        /// </summary>
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri, LauncherOptions options)
        {
            return new AsyncOperation<bool>(Task.Run(() =>
            {
                string handler = (Environment.GetEnvironmentVariable("PATH") ?? "")
                    .Split(Path.PathSeparator)
                    .Where(dir => dir.Length > 0)
                    .Select(dir => Path.Combine(dir, uri.Scheme))
                    .FirstOrDefault(File.Exists);
                if (handler == null)
                    return false;
                var startInfo = new ProcessStartInfo(handler) { UseShellExecute = false };
                startInfo.Arguments = "'" + uri.OriginalString.Replace("'", "'\\''") + "'";
                Process.Start(startInfo).Dispose();
                return true;
            }));
        }
    }

    class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        readonly Task<TResult> task;

        public AsyncOperation(Task<TResult> task)
        {
            this.task = task;
        }

        public Task<TResult> AsTask()
        {
            return task;
        }
    }
}

namespace System
{
    /// <summary>
    /// Makes IAsyncOperation awaitable, as the extension of the same name does on Windows.
    /// </summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> operation)
        {
            return operation.AsTask().GetAwaiter();
        }
    }
}
