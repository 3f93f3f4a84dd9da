/*
 * Holds the node's base URI and a blockchain key as plain settable fields.
 */
namespace Milk
{
    public class Configuration
    {
        public string bootstrapUri;
        public string blockchainKey;
    }
}
