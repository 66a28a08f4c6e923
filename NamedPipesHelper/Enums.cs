/*
 * Command and outcome codes that the pipe client and server exchange inside messages.
 */
namespace NamedPipesHelper
{
    public static class Enums
    {
        public enum CommandType
        {
            Connect,
            Quit
        }

        public enum ResponseType
        {
            OK,
            Ready,
            Error,
            Unknown
        }
    }
}
