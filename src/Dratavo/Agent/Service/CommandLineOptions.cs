/*
 * Maps the agent's command line to properties through CommandLineParser attributes and decides
 * where the API key comes from. Create turns any parse error into an ArgumentException instead of
 * printing help. ResolveApiKey returns either the --api-key value or one line read from the given
 * reader, and refuses when both are given.
 */
using System;
using System.IO;
using System.Linq;
using CommandLine;

namespace Dratavo.Agent.Service {
    public sealed class CommandLineOptions {
        public static CommandLineOptions Create(string[] args) {
            CommandLineOptions commandLine = null;
            // A null HelpWriter stops the library from writing help or error text to the console.
            using (var parser = new Parser(settings => settings.HelpWriter = null)) {
                // pass commandLine ref to local variable
                parser.ParseArguments<CommandLineOptions>(args)
                    .WithParsed(options => {
                        commandLine = options;
                    })
                    .WithNotParsed(errors => {
                        // Distinct keeps one entry per error kind, so two missing required options
                        // produce a single MissingRequiredOptionError tag.
                        throw new ArgumentException($"Invalid mods agent startup options: {string.Join(", ", errors.Select(error => error.Tag).Distinct())}");
                    });
            }
            return commandLine;
        }

        [Option("pid", Required = false, HelpText = "Owner process id")]
        public int? ProcessId { get; set; }

        [Option("port", Required = true, HelpText = "Ports range start port. The agent will attempt to setup the server starting with this port")]
        public int? Port { get; set; }

        /// <summary>
        /// Inclusive end of the port range; when absent, Start tries only the start port.
        /// </summary>
        [Option("to-port", Required = false, HelpText = "Ports range end port. The agent will attempt to setup the server ending with this port")]
        public int? PortRange { get; set; }

        [Option("appDataPath", Required = false, HelpText = "The Application Data Path. The location in which all the agent app data will be saved")]
        public string ApplicationDataPath { get; set; }

        [Option("clientId", Required = true, HelpText = "The Client Identifier. An identifier for the client launching the agent process")]
        public string ClientID { get; set; }

        [Option("api-key", Required = false, HelpText = "The Api Key to enforce for API requests")]
        public string ApiKey { get; set; }

        [Option("api-key-stdin", Required = false, HelpText = "Read the API key from one line of standard input")]
        public bool ApiKeyStdin { get; set; }

        public string ResolveApiKey(TextReader input) {
            // Without the stdin flag the result is ApiKey, which may be null, and a null key turns
            // off the server's Authorization check.
            if (!ApiKeyStdin) {
                return ApiKey;
            }

            if (ApiKey != null) {
                throw new ArgumentException("Specify only one API key source");
            }

            string value = input.ReadLine();
            if (string.IsNullOrWhiteSpace(value)) {
                throw new InvalidOperationException("An API key is required on stdin");
            }

            // The line is returned untrimmed, so " abc" must match the Bearer token including the
            // leading space.
            return value;
        }
    }
}
