/*
 * Turns the raw argument array into typed options: the first entry is the project path and the
 * rest are read as configuration keys.
 */
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace WaveEngine.Project.Cli
{
    public class ProgramArguments
    {
        public string[] Arguments { get; }

        public string Project { get; }

        public bool AvailableProfiles { get; }

        public bool ListProfiles { get; }

        public string AddProfile { get; }

        public bool RemoveProfile { get; }

        public string ProfileName { get; }

        public ProgramArguments(string[] args)
        {
            this.Arguments = args;
            // The command-line provider ignores single-dash switches that are not mapped; each
            // mapped switch becomes the key read below.
            var switchMappings = new Dictionary<string, string>()
                                    {
                                        { "-available", "availableProfiles" },
                                        { "-list", "listProfiles" },
                                        { "-add", "addProfile" },
                                        { "-remove", "removeProfile" },
                                        { "-name", "profileName" },
                                    };

            // With no arguments, this indexing throws IndexOutOfRangeException.
            this.Project = args[0];
            // The project path is not a switch: a rooted path such as "/home/me/Game.weproj" would
            // otherwise be read as a "/key value" pair that swallows the next switch.
            var config = new ConfigurationBuilder()
                .AddCommandLine(args.Skip(1).ToArray(), switchMappings)
                .Build();

            // Absent keys give the type's default: false for the flags and null for addProfile and
            // profileName, which CliService treats as not requested.
            this.AvailableProfiles = config.GetValue<bool>("availableProfiles");
            this.ListProfiles = config.GetValue<bool>("listProfiles");
            this.AddProfile = config.GetValue<string>("addProfile");
            this.RemoveProfile = config.GetValue<bool>("removeProfile");
            this.ProfileName = config.GetValue<string>("profileName");
        }
    }
}
