/*
 * Serializes a drop to JSON, posts it through the network sender and parses the node's reply as a
 * JSON object.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Milk
{
    public class Client
    {
        private readonly Configuration configuration;
        private readonly Network network;

        public Client(Configuration configuration, Network network)
        {
            this.configuration = configuration;
            this.network = network;
        }

        public async Task<JObject> put(Drop drop, string blockchainKey)
        {
            var reply = await network.post(configuration.bootstrapUri + "/" + blockchainKey, JsonConvert.SerializeObject(drop));
            return JObject.Parse(reply);
        }
    }
}
