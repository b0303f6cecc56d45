// Stand-in for a NEO N3 blockchain node's JSON-RPC (getnep11balances, getnep17balances), which can't be had here; it answers from Neo/wallets.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Neo
{
    public static class NeoNode
    {
        const int DefaultBlock = 4812345;
        static readonly object Gate = new object();
        static TcpListener _listener;
        static string _address;
        static JObject _wallets;

        public static string Start(string dataFile = null)
        {
            lock (Gate)
            {
                if (_listener != null) return _address;
                string path = dataFile;
                if (string.IsNullOrEmpty(path)) path = Environment.GetEnvironmentVariable("NEO_NODE_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "Neo", "wallets.json");
                _wallets = JObject.Parse(File.ReadAllText(path));
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                _listener = listener;
                _address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "NeoNode" }.Start();
                return _address;
            }
        }

        static void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.Latin1, false, 4096, true);
                    // Only the request line is parsed and the headers are skipped. A request body
                    // is never read, so a JSON-RPC POST body, which a NEO node's RPC server
                    // accepts, is ignored here; only method, params and id in the query string
                    // count.
                    string requestLine = reader.ReadLine();
                    if (string.IsNullOrEmpty(requestLine)) return;
                    string header;
                    while (!string.IsNullOrEmpty(header = reader.ReadLine())) { }
                    string[] parts = requestLine.Split(' ');
                    string target = parts.Length > 1 ? parts[1] : "/";
                    string body = Handle(target);
                    byte[] payload = Encoding.UTF8.GetBytes(body ?? "");
                    string head = (body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK") +
                        "\r\nContent-Type: application/json\r\nContent-Length: " + payload.Length + "\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(payload, 0, payload.Length);
                    stream.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
            }
            catch (Exception) { }
        }

        static string Handle(string target)
        {
            string path = target, query = "";
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                int slash = target.IndexOf('/', target.IndexOf("//", StringComparison.Ordinal) + 2);
                path = slash < 0 ? "/" : target.Substring(slash);
            }
            int q = path.IndexOf('?');
            if (q >= 0) { query = path.Substring(q + 1); path = path.Substring(0, q); }
            if (path != "/" && path != "") return null;

            var args = new Dictionary<string, string>();
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                args[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
            }

            var response = new JObject { ["jsonrpc"] = "2.0", ["id"] = Id(args) };
            args.TryGetValue("method", out string method);
            args.TryGetValue("params", out string rawParams);
            // Only these two methods answer; any other method a NEO node serves gets -32601 here.
            if ((method != "getnep11balances" && method != "getnep17balances") || string.IsNullOrEmpty(rawParams))
                return Error(response, -32601, "Method not found");

            string address;
            try { address = JArray.Parse(rawParams)[0].Value<string>(); }
            catch (Exception) { address = null; }
            if (string.IsNullOrEmpty(address)) return Error(response, -32602, "Invalid params");

            var balance = new JArray();
            // An address missing from the data file gives an empty balance, whatever its form,
            // where a NEO node rejects an address it can't parse.
            var wallet = _wallets[address] as JObject;
            if (method == "getnep11balances")
            {
                foreach (JObject asset in (wallet?["nep11"] as JArray) ?? new JArray())
                {
                    var tokens = new JArray();
                    foreach (JToken token in (asset["tokens"] as JArray) ?? new JArray())
                        tokens.Add(new JObject
                        {
                            ["tokenid"] = Convert.ToHexStringLower(Encoding.ASCII.GetBytes((string)token)),
                            ["amount"] = "1",
                            ["lastupdatedblock"] = (int?)asset["lastupdatedblock"] ?? DefaultBlock
                        });
                    balance.Add(new JObject
                    {
                        ["assethash"] = (string)asset["assethash"], ["name"] = (string)asset["name"],
                        ["symbol"] = (string)asset["symbol"], ["decimals"] = "0", ["tokens"] = tokens
                    });
                }
            }
            else
            {
                foreach (JObject asset in (wallet?["nep17"] as JArray) ?? new JArray())
                    balance.Add(new JObject
                    {
                        ["assethash"] = (string)asset["assethash"], ["name"] = (string)asset["name"],
                        ["symbol"] = (string)asset["symbol"], ["decimals"] = (string)asset["decimals"] ?? "0",
                        ["amount"] = (string)asset["amount"] ?? "0",
                        ["lastupdatedblock"] = (int?)asset["lastupdatedblock"] ?? DefaultBlock
                    });
            }
            response["result"] = new JObject { ["address"] = address, ["balance"] = balance };
            return response.ToString(Formatting.None);
        }

        static JToken Id(Dictionary<string, string> args)
        {
            if (!args.TryGetValue("id", out string id) || id.Length == 0) return 1;
            if (long.TryParse(id, out long n)) return n;
            return id.Trim('"');
        }

        static string Error(JObject response, int code, string message)
        {
            response["error"] = new JObject { ["code"] = code, ["message"] = message };
            return response.ToString(Formatting.None);
        }

        static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}
