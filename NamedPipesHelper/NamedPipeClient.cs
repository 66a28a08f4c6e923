/*
 * Sends one command at a time to a server on the local machine over a duplex named pipe and
 * returns the decoded reply. The first send connects, waiting up to two seconds, and requires the
 * server's greeting to be Ready before any command is written. Later sends reuse the open
 * connection. Each exchange is one line written and one line read back, both XML from
 * MessageHelper. RequestServerQuit is the only public command, and it closes the pipe once the
 * reply arrives.
 */
using System;
using System.IO;
using System.IO.Pipes;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;

using MessageLevel = WELVAVEX.Common.Logger.Enums.MessageLevel;

namespace NamedPipesHelper
{
    public sealed class NamedPipeClient : IDisposable
    {
        private readonly NamedPipeClientStream pipeClient;
        private readonly StreamReader streamReader;
        private readonly StreamWriter streamWriter;
        private readonly string pipeName;
        private readonly ILogger logger;
        private bool disposedValue;

        public NamedPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
            logger = BasicLogger.Instance;
            pipeClient = new NamedPipeClientStream(
                serverName: ".",
                pipeName: pipeName,
                direction: PipeDirection.InOut,
                options: PipeOptions.None);

            streamReader = new StreamReader(pipeClient);
            streamWriter = new StreamWriter(pipeClient);
        }

        /// <summary>
        /// Returns true only when the server answers the Quit command with OK.
        /// </summary>
        public bool RequestServerQuit()
        {
            var message = new MessageItem
            {
                CommandType = Enums.CommandType.Quit
            };

            var response = SendMessageToServer(message);

            if (pipeClient.IsConnected)
                pipeClient.Close();
            return response.ResponseType == Enums.ResponseType.OK;
        }

        private ResponseItem SendMessageToServer(MessageItem messageItem)
        {
            var data = MessageHelper.EncodeMessage(messageItem);

            if (!pipeClient.IsConnected)
            {
                // The timeout is in milliseconds; if no server accepts within two seconds, a
                // TimeoutException propagates to the caller.
                pipeClient.Connect(2000);

                var initial = MessageHelper.DecodeResponse(streamReader.ReadLine());

                // The server greets each new connection with Ready. OK, Error and Unknown make the
                // call log and throw, while Ready or any other value falls to default and lets the
                // send continue.
                switch (initial.ResponseType)
                {
                    case Enums.ResponseType.OK:
                    case Enums.ResponseType.Error:
                    case Enums.ResponseType.Unknown:
                        logger.LogMessage(LogTo.Both, MessageLevel.Error, "NamedPipesClient", "Invalid response from server.");
                        throw new ArgumentException("Invalid response from server.");
                    default:
                        break;
                }
            }

            streamWriter.WriteLine(data);
            streamWriter.Flush();

            // Blocks until the server has read everything written, then reads exactly one reply
            // line.
            pipeClient.WaitForPipeDrain();

            var response = streamReader.ReadLine();
            return MessageHelper.DecodeResponse(response);
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Closing the reader and writer also closes the pipe under them, so the call
                    // after them has nothing left to do. The writer flushes as it closes, which a
                    // closed or unconnected pipe refuses, so it goes first and only while connected.
                    if (pipeClient.IsConnected)
                        streamWriter.Close();
                    streamReader.Close();
                    pipeClient.Close();
                }

                disposedValue = true;
            }
        }

        public void Dispose() => 
            Dispose(true);
    }
}
