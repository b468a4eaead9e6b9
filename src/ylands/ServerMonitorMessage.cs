/*
 * Builds a list of named commands, each mapping parameter keys to lists of string values, and
 * renders the whole list as JSON. Callers add a command through AddCommand, fill the returned
 * Command with AddParameter or AddValue, then call ToString to serialize everything added so far.
 */
using LitJson;
using System.Collections.Generic;

namespace ylands
{
    public class ServerMonitorMessage
    {
        private class Content
        {
            public List<Command> Commands { get; set; }
        }

        public class Command
        {
            public Command(string name)
            {
                Name = name;
                Parameters = new Dictionary<string, List<string>>();
            }

            public string Name { get; set; }
            public Dictionary<string, List<string>> Parameters { get; set; }

            /// <summary>
            /// Repeated keys append rather than replace: AddParameter("id","a") then
            /// AddParameter("id","b") leaves id holding ["a","b"].
            /// </summary>
            public void AddParameter(string key, string value)
            {
                if (!Parameters.ContainsKey(key))
                {
                    Parameters.Add(key, new List<string>());
                }
                Parameters[key].Add(value);
            }

            /// <summary>
            /// Works like AddParameter with the key fixed to "values".
            /// </summary>
            public void AddValue(string value)
            {
                if (!Parameters.ContainsKey("values"))
                {
                    Parameters.Add("values", new List<string>());
                }
                Parameters["values"].Add(value);
            }
        }

        public ServerMonitorMessage()
        {
            _message = new Content();
            _message.Commands = new List<Command>();
        }

        public Command AddCommand(string command)
        {
            Command cmd = new Command(command);
            _message.Commands.Add(cmd);
            return cmd;
        }

        /// <summary>
        /// Serializes the private Content wrapper, so the output is an object holding a Commands
        /// array, shaped like {"Commands":[{"Name":"kick","Parameters":{"id":["a"]}}]}.
        /// </summary>
        public override string ToString()
        {
            return JsonMapper.ToJson(_message);
        }

        private Content _message;
    }
}
