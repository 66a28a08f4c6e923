/*
 * Runs a background loop that serves clients one at a time on a named pipe until its cancellation
 * source is cancelled. For each connection it creates a fresh pipe instance and sends a Ready
 * greeting. It then reads one XML command per line and writes one XML reply per line. A Quit
 * command cancels the shared source, so both loops end after its OK reply; other commands get an
 * Error reply. The pipe field holds the latest instance, which RespondToClient and Dispose both
 * use.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;

using MessageLevel = WELVAVEX.Common.Logger.Enums.MessageLevel;

namespace NamedPipesHelper
{
    public sealed class NamedPipeServer : IDisposable
    {
        private NamedPipeServerStream pipeServer;
        private readonly ILogger logger;
        private bool disposedValue;

        /// <summary>
        /// The caller owns the source. Cancelling it from outside ends the loops at their next
        /// condition check, and cancelling before StartServer's task begins keeps the task from
        /// running at all.
        /// </summary>
        public NamedPipeServer(CancellationTokenSource cts)
        { 
            CancellationTokenSource = cts;
            logger = BasicLogger.Instance;
        }

        public CancellationTokenSource CancellationTokenSource { get; private set; }

        public Task StartServer(string pipeName)
        {            
            return Task.Run(() =>
            {
                do
                {
                    // At most two instances of this pipe name may exist at once; each pass creates
                    // a new one and disposes it in the finally block.
                    pipeServer = new NamedPipeServerStream(
                        pipeName: pipeName,
                        direction: PipeDirection.InOut,
                        maxNumberOfServerInstances: 2);

                    var reader = new StreamReader(pipeServer);
                    var writer = new StreamWriter(pipeServer);

                    try
                    {
                        pipeServer.WaitForConnection();

                        RespondToClient(writer, new ResponseItem
                        {
                            CommandType = Enums.CommandType.Connect,
                            ResponseType = Enums.ResponseType.Ready
                        });

                        do
                        {
                            var data = reader.ReadLine();
                            // When the client closes its end, ReadLine returns null at end of
                            // stream, so this check ends the session instead of decoding the null
                            // result and lets the outer loop wait for the next client.
                            if (!pipeServer.IsConnected)
                                break;

                            var message = MessageHelper.DecodeMessage(data);

                            switch (message.CommandType)
                            {
                                case Enums.CommandType.Quit:
                                    logger.LogMessage(LogTo.File, MessageLevel.Debug, "NamedPipesServer", "QUIT command received.");
                                    // Cancelling before replying means the inner loop exits right
                                    // after the OK is sent, and the outer loop then stops without
                                    // waiting for another client.
                                    CancellationTokenSource.Cancel();
                                    RespondToClient(writer, new ResponseItem
                                    {
                                        CommandType = message.CommandType,
                                        ResponseType = Enums.ResponseType.OK
                                    });
                                    break;
                                default:
                                    logger.LogMessage(LogTo.File, MessageLevel.Error, "NamedPipesServer", "UNKNOWN command received.");
                                    RespondToClient(writer, new ResponseItem
                                    {
                                        CommandType = message.CommandType,
                                        ResponseType = Enums.ResponseType.Error
                                    });
                                    break;
                            }
                        }
                        while (!CancellationTokenSource.IsCancellationRequested);
                    }
                    finally
                    {
                        // Draining before Disconnect lets the client read the last reply; if the
                        // client has already gone, the pipe goes straight to disposal.
                        if (pipeServer.IsConnected)
                        {
                            pipeServer.WaitForPipeDrain();
                            pipeServer.Disconnect();
                        }
                        pipeServer.Dispose();
                    }

                } while (!CancellationTokenSource.IsCancellationRequested);

            }, CancellationTokenSource.Token);
        }

        private void RespondToClient(StreamWriter sw, ResponseItem response)
        {
            var data = MessageHelper.EncodeResponse(response);
            sw.WriteLine(data);
            sw.Flush();
            // Blocks until the client has read the reply, which keeps each request and reply in
            // lockstep.
            pipeServer.WaitForPipeDrain();
        }

        public void StopServer() => 
            Dispose();

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (pipeServer != null && pipeServer.IsConnected)
                    {
                        pipeServer.WaitForPipeDrain();
                        pipeServer.Disconnect();
                    }
                }
                disposedValue = true;
            }
        }        

        public void Dispose() => 
            Dispose(true);
    }
}
