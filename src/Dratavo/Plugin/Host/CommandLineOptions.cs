/*
 * Defines the agent's command-line switches for the CommandLine parser and turns an argument array
 * into an options object.
 */
using System.IO;
using CommandLine;
using Dratavo.Logging;

namespace Dratavo.Plugin.Host
{
    public sealed class CommandLineOptions
    {
        [Option("pid", Required = false, HelpText = "Owner process id")]
        public int? ProcessId { get; set; }

        /// <summary>
        /// Marked required, so leaving it out makes parsing fail and Create returns options with
        /// Port still null.
        /// </summary>
        [Option("port", Required = true, HelpText = "Ports range start port. The agent will attempt to setup the server starting with this port")]
        public int? Port { get; set; }

        [Option("to-port", Required = false, HelpText = "Ports range end port. The agent will attempt to setup the server ending with this port")]
        public int? PortRange { get; set; }

        [Option("appDataPath", Required = false,
            HelpText =
                "The Application Data Path. The location in which all the agent app data will be saved")]
        public string ApplicationDataPath { get; set; }

        [Option("clientId", Required = true,
            HelpText =
                "The Client Identifier. An identifier for the client launching the agent process")]
        public string ClientID { get; set; }

        [Option("api-key", Required = false,
            HelpText =
                "The Api Key to enforce for API requests")]
        public string ApiKey { get; set; }

        /// <summary>
        /// Creates an empty instance and replaces it only when parsing succeeds. Invalid arguments,
        /// or a missing --port or --clientId, therefore give an object with every property null
        /// instead of an exception. Parser.Default writes its help and error text to the console.
        /// </summary>
        public static CommandLineOptions Create(string[] args)
        {
            var options = new CommandLineOptions();
            Parser.Default.ParseArguments<CommandLineOptions>(args)
                .WithParsed(o => { options = o; });
            return options;
        }
    }
}
