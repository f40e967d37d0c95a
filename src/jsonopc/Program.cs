/*
 * Runs an interactive console loop that turns each typed line into a command and options, then
 * connects to an OPC DA server, reads items named in a JSON request, or disconnects. ParseLine and
 * Input split the line, and Main dispatches on the lowercased command. The connected server lives
 * in the static _opcServer, set by Connect and used by Get and Disconnect, so a connect must
 * succeed before a read. Any exception from a command is printed and the prompt returns.
 */
using Opc.Da;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Helpers;

namespace jsonopc
{
    internal class Program
    {
        /// <summary>
        /// Null until Connect runs; quit checks it before disconnecting.
        /// </summary>
        static Server _opcServer;

        static void Connect(Param[] parameters)
        {
            var host = "";
            var server = "";

            // Repeated options overwrite earlier ones, and unknown options are ignored.
            foreach (Param param in parameters)
            {
                if (param.Option == "h" || param.Option == "host")
                {
                    host = param.Value;
                }
                else if (param.Option == "s" || param.Option == "server")
                {
                    server = param.Value;
                }
            }

            if (host == "" || server == "")
            {
                Console.WriteLine("Missing params. See help for details on command usage.");
                return;
            }

            var factory = new OpcCom.Factory();
            var url = string.Format("opcda://{0}/{1}", host, server);
            _opcServer = new Server(factory, new Opc.URL(url));
            _opcServer.Connect();
            Console.WriteLine(string.Format("Connected to {0} on {1}", server, host));
        }

        /// <summary>
        /// Relies on _opcServer having been set by an earlier Connect.
        /// </summary>
        static void Disconnect()
        {
            _opcServer.Disconnect();
            Console.WriteLine("Server disconnected.");
        }

        static Input ParseLine(string line)
        {
            var command = "";
            var query = "";

            // The first space separates command from options: "connect -h x" gives "connect" and
            // "-h x"; a line with no space is all command, and its empty query yields no params.
            if (line.Contains(" "))
            {
                command = line.Substring(0, line.IndexOf(" ")).ToLower();
                query = line.Substring(line.IndexOf(" ")).Trim();
            }
            else
            {
                command = line.ToLower();
            }

            return new Input(command, query);
        }

        static void Get(Param[] parameters)
        {
            var json = "";

            foreach (Param param in parameters)
            {
                if (param.Option == "r" || param.Option == "read")
                {
                    json = param.Value;
                }
            }

            if (json == "")
            {
                Console.WriteLine("Invalid params. See help for details on command usage.");
                return;
            }

            // itemList remembers each OPC item name by (group, key); data holds the same keys with
            // null slots that the read results fill.
            var itemList = new SortedList<Tuple<string, string>, string>();
            var data = new SortedList<string, SortedList<string, object>>();
            // Expects {"get":{group:{key:itemName}}}, e.g.
            // {"get":{"b":{"y":"I2","x":"I1"},"a":{"z":"I3"}}}; a repeated key within a group
            // makes Add throw.
            dynamic request = Json.Decode(json);

            foreach (var group in request["get"])
            {
                var groupList = new SortedList<string, object>();

                foreach (var item in request["get"][group.Key])
                {
                    itemList.Add(Tuple.Create(group.Key, item.Key), item.Value);
                    groupList.Add(item.Key, null);
                }

                data.Add(group.Key, groupList);
            }

            // The JSON is decoded before this check, so a malformed request is reported even while
            // not connected.
            if (_opcServer == null || !_opcServer.IsConnected)
            {
                Console.WriteLine("Not connected to OPC server. Use 'connect' first or see 'help'.");
                return;
            }

            var items = new Item[itemList.Count];
            var i = 0;

            // Items follow sorted group then sorted key, the same order the index loop below walks
            // data, so values[i] lands on its own key; the example yields I3, I1, I2.
            foreach (var group in data)
            {
                foreach (var key in group.Value.Keys)
                {
                    items[i] = new Item() { ItemName = itemList[Tuple.Create(group.Key, key)] };
                    i++;
                }
            }

            var values = _opcServer.Read(items);

            i = 0;
            for (var j = 0; j < data.Count; j++)
            {
                var group = data[data.Keys[j]];
                for (var k = 0; k < group.Count; k++)
                {
                    group[group.Keys[k]] = values[i].Value;
                    i++;
                }
            }

            // Each sorted list serializes as a JSON object, giving
            // {"a":{"z":v3},"b":{"x":v1,"y":v2}} for the example.
            Console.WriteLine(data.ToJson());
        }

        static void ShowHelp()
        {
            Console.WriteLine(
@"Usage: jsonopc <command>

Where <command> is one of the following:
   connect, exit, read, quit

Options for: read
    -r|-read    Request a read of the following (JSON should be supplied).

Options for: connect
   -h|-host     Set the OPC hostname. e.g. localhost or 127.0.0.1.
   -s|-server   Set the OPC server. e.g. Matrikon.OPC.Simulation.

");
        }

        static void Main(string[] args)
        {
            Console.WriteLine("jsonopc " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
            Console.Write("> ");

            while (true)
            {
                // A null read at end of input counts as quit, so the loop ends.
                var line = (Console.ReadLine() ?? "quit").Trim();

                try
                {
                    var input = ParseLine(line);

                    if (input.Command == "quit" || input.Command == "exit")
                    {
                        if (_opcServer != null && _opcServer.IsConnected)
                        {
                            Disconnect();
                        }

                        break;
                    }

                    if (input.Command == "help")
                    {
                        ShowHelp();
                    }
                    else
                    {
                        switch (input.Command)
                        {
                            case "":
                                break;
                            case "connect":
                                Connect(input.Params);
                                break;
                            case "disconnect":
                                Disconnect();
                                break;
                            case "get":
                            case "read":
                                Get(input.Params);
                                break;
                            default:
                                Console.WriteLine("Invalid command. Type 'help' for a list of commands.");
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors from parsing, JSON decoding or OPC calls are printed as their
                    // message, and the loop continues.
                    Console.WriteLine(e.Message);
                }

                Console.Write("> ");
            }
        }
    }
}
