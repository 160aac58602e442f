using System.Runtime.CompilerServices;
using System.Text.Json;
using WaveEngine.Project.Services;

namespace WaveEngine.Project.Cli
{
    /// <summary>
    /// Read-only values fixed at construction; the string options are null when not supplied.
    /// </summary>
    public class ProgramArguments
    {
        public string[] Arguments { get; }

        public string? Project { get; }

        public bool AvailableProfiles { get; }

        public bool ListProfiles { get; }

        public string? AddProfile { get; }

        public bool RemoveProfile { get; }

        public string? ProfileName { get; }
    }
}
