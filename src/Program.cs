/*
 * Reads command-line tags and their values into a drop's content and a client configuration,
 * taking the document signature either as given or as the SHA-256 hex digest of a file. It then
 * checks that the bootstrap URI, blockchain key and signature are all set. After that it starts an
 * asynchronous put of the drop and holds the process open until that put has finished and printed
 * its result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Milk;
using static System.IO.File;

namespace Command
{
    class Program
    {
        /// <summary>
        /// A null error prints only the two usage forms.
        /// </summary>
        private static void print_error(string error)
        {
            if (error != null) Console.WriteLine(error);
            Console.WriteLine("command [--nickname {myNickname}] --filename {filename} [--note {note}] -b {boostrapUri} -x {blockchainKey}");
            Console.WriteLine("command [--nickname {myNickname}] --signature {signature} [--note {note}] -b {boostrapUri} -x {blockchainKey}");
        }

        /// <summary>
        /// Set to 0 once both JSON lines are printed or the put has failed; Main polls it every
        /// 100 ms before exiting.
        /// </summary>
        private static int working = 1;
        
        /// <summary>
        /// If the put throws, the message is printed and the exit code is set to 1. The finally
        /// block still clears the flag, so Main's wait ends on both success and failure.
        /// </summary>
        private static async Task Operation(DropContent content, Configuration configuration)
        {
            try
            {
                var client = new Client(configuration, new Network());
                var drop = new Drop();
                drop.setContent(content, null);
                var reply = await client.put(drop, configuration.blockchainKey);
                
                // The drop is serialized only after the put returns, so it is printed alongside
                // the reply.
                Console.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(drop));
                Console.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(reply));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
            finally
            {
                working = 0;
            }
        }

        static void Main(string[] args)
        {
            var content = new DropContent();
            var configuration = new Configuration();

            // nickname - a nickname for this drop
            // filename - a file name to calculate the document signature from
            // signature - the document signature
            // note - a note attached to the drop
            // b - bootstrap URI
            // x - blockchain key
            string currentTag = null;

            if (args.Length != 0) {
                foreach (var arg in args) {
                    if (arg.StartsWith("-"))
                    {
                        // Every hyphen is removed, not just the leading ones, so "--nickname" and
                        // "-nickname" both become "nickname". Any value that begins with a hyphen
                        // is taken as a tag, never as a value.
                        currentTag = arg.Replace("-", "");
                    }
                    else {
                        // Values before any tag, or after an unknown tag, match no case and are
                        // dropped. The tag stays set, so "-b u1 u2" ends with bootstrapUri "u2".
                        switch (currentTag)
                        {
                            case "nickname" :
                                content.nickname = arg;
                                break;
                            case "signature" : 
                                content.signature = arg;
                                break;
                            case "note" : 
                                content.note = arg;
                                break;                           
                            // BitConverter yields "AB-CD-..."; stripping the hyphens leaves 64
                            // uppercase hex characters. A later --signature or --filename
                            // overwrites this value, so the last one wins.
                            case "filename" :
                                using (var fileStream = OpenRead(arg)) {
                                    using (var sha256 = SHA256.Create())
                                    {
                                        byte[] hashValue = sha256.ComputeHash(fileStream);
                                        content.signature = BitConverter.ToString(hashValue).Replace("-", String.Empty);
                                    }
                                }
                                break;
                            case "b" :
                                configuration.bootstrapUri = arg;
                                break;
                            case "x" :
                                configuration.blockchainKey = arg;
                                break;
                        }                 
                    }
                }

                // Only the first missing item, in this order, is reported before returning.
                if (configuration.bootstrapUri == null)
                {
                    print_error("Missing boostrapUri");
                    return;
                }

                if (configuration.blockchainKey == null)
                {
                    print_error("Missing blockchainKey");
                    return;
                }

                if (content.signature == null)
                {
                    print_error("Missing document signature");
                    return;
                }

                // Operation is not awaited, so Main blocks on the working flag below until
                // Operation has printed its result or its error.
                Operation(content, configuration);

                // Completion is noticed within about 100 ms.
                while (working == 1) {
                    Thread.Sleep(100);
                }
                
            }
            else {
                print_error("Missing parameters");
            }
        }
    }
}
