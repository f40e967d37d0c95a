// Stand-in for the OPC Foundation's OPC .NET API (OpcNetApi.dll, OpcNetApi.Com.dll) and an OPC DA
// server, which can't be had here. The server SERVER is the file SERVER.json, one JSON object from
// item names to values, in the folder that OPCDA_SIM_DIR names (the current folder when unset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace Opc
{
    public class URL
    {
        /// <summary>
        /// Keeps only the name after the last '/', so the host is ignored. The real API connects to
        /// that host.
        /// </summary>
        public URL(string url) { Server = url.Substring(url.LastIndexOf('/') + 1); }

        public string Server { get; }
    }
}

namespace OpcCom
{
    public class Factory { }
}

namespace Opc.Da
{
    public class Item
    {
        public string ItemName { get; set; }
    }

    public class ItemValueResult
    {
        public object Value { get; set; }
    }

    public class Server
    {
        private readonly string _name;
        private readonly string _file;

        public Server(OpcCom.Factory factory, URL url)
        {
            _name = url.Server;
            _file = Path.Combine(Environment.GetEnvironmentVariable("OPCDA_SIM_DIR") ?? ".", _name + ".json");
        }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            if (!File.Exists(_file)) throw new Exception("OPC server " + _name + " not found.");
            IsConnected = true;
        }

        public void Disconnect() { IsConnected = false; }

        public ItemValueResult[] Read(Item[] items)
        {
            var values = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(_file));
            return items.Select(item => new ItemValueResult { Value = values.TryGetValue(item.ItemName, out var value) ? value : null }).ToArray();
        }
    }
}
