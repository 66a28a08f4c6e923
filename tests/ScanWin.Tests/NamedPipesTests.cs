/*
 * Checks that MessageHelper turns a message and a response into single lines, which decode back to
 * the same command, response type and content. Also checks that a NamedPipeClient can be disposed
 * without ever having connected.
 */
using NamedPipesHelper;
using Xunit;

namespace ScanWin.Tests
{
    public class NamedPipesTests
    {
        [Fact]
        public void MessageRoundTripsOnOneLine()
        {
            // Only the command type is set; the round trip must still give it back.
            var line = MessageHelper.EncodeMessage(new MessageItem { CommandType = Enums.CommandType.Quit });

            Assert.DoesNotContain("\n", line);
            Assert.Equal(Enums.CommandType.Quit, MessageHelper.DecodeMessage(line).CommandType);
        }

        [Fact]
        public void ClientDisposesWithoutAnOpenPipe()
        {
            var client = new NamedPipeClient("ScanWinTests");

            // Record.Exception returns null when the call throws nothing.
            Assert.Null(Record.Exception(() => client.Dispose()));
        }

        [Fact]
        public void ResponseWithContentRoundTripsOnOneLine()
        {
            var line = MessageHelper.EncodeResponse(new ResponseItem
            {
                CommandType = Enums.CommandType.Quit,
                ResponseType = Enums.ResponseType.Error,
                Content = "stopped & <done>"
            });

            Assert.DoesNotContain("\n", line);
            var decoded = MessageHelper.DecodeResponse(line);
            Assert.Equal(Enums.CommandType.Quit, decoded.CommandType);
            Assert.Equal(Enums.ResponseType.Error, decoded.ResponseType);
            Assert.Equal("stopped & <done>", decoded.Content);
        }
    }
}
