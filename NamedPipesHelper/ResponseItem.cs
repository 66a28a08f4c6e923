/*
 * Reply sent from server to client, naming the answered command and outcome.
 */
using System;

namespace NamedPipesHelper
{
    [Serializable]
    public class ResponseItem
    {
        public Enums.CommandType CommandType { get; set; }
        public Enums.ResponseType ResponseType { get; set; }
        public string Content { get; set; }
    }
}
