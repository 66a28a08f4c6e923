/*
 * Command sent from client to server, serialized as one XML line.
 */
using System;

namespace NamedPipesHelper
{
    [Serializable]
    public class MessageItem
    {
        public Enums.CommandType CommandType { get; set; }
    }
}
