using System;
using System.Threading;
using System.Threading.Tasks;
using NamedPipesHelper;

namespace ScanWinExamples
{
    public static partial class Program
    {
        /// <summary>
        /// pipes: starts a server on the "ScanWin" pipe, has a client ask it to quit, and prints the
        /// answer and whether the server's task ended. Pipes run on Windows only; elsewhere the
        /// errors are printed as they come.
        /// </summary>
        private static int PipesVerb(string[] args)
        {
            var cts = new CancellationTokenSource();
            var server = new NamedPipeServer(cts);
            Task serverTask = server.StartServer("ScanWin");
            var answer = false;
            try
            {
                using (var client = new NamedPipeClient("ScanWin"))
                {
                    answer = client.RequestServerQuit();
                }
                Console.WriteLine($"Client: quit accepted = {answer}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Client: {ex.GetType().Name}: {ex.Message}");
            }

            // The server's wait for a client is not cancellable, so the wait here is bounded.
            var ended = false;
            try
            {
                ended = serverTask.Wait(TimeSpan.FromSeconds(5));
            }
            catch (AggregateException ex)
            {
                ended = true;
                ex.Handle(e =>
                {
                    Console.WriteLine($"Server: {e.GetType().Name}: {e.Message}");
                    return true;
                });
            }
            Console.WriteLine($"Server task ended: {ended} ({serverTask.Status}), cancel requested: {cts.IsCancellationRequested}");
            return answer && ended ? 0 : 1;
        }
    }
}
