// Stand-in for the blockchain node at the bootstrap URI: keeps one chain of blocks for each
// blockchain key in memory, appends a block for each POSTed drop and answers with that block.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class Node
    {
        static void Main(string[] args)
        {
            listen(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/").Wait();
        }

        /// <summary>Starts listening on the prefix at once; the returned task serves requests.</summary>
        public static Task listen(string prefix)
        {
            var chains = new Dictionary<string, List<JObject>>();
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            return Task.Run(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    var key = context.Request.Url.AbsolutePath.Trim('/');
                    var drop = JToken.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    if (!chains.TryGetValue(key, out var chain)) chains[key] = chain = new List<JObject>();
                    var block = new JObject
                    {
                        ["index"] = chain.Count,
                        ["timestamp"] = DateTime.UtcNow.ToString("o"),
                        ["previousHash"] = chain.Count == 0 ? new string('0', 64) : chain[^1]["hash"],
                        ["drop"] = drop
                    };
                    block["hash"] = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(block.ToString(Formatting.None))));
                    chain.Add(block);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(block.ToString(Formatting.None)));
                    context.Response.Close();
                }
            });
        }
    }
}
