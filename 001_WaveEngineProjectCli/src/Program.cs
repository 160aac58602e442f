using System.Runtime.CompilerServices;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("WaveEngine.Project.Cli.Windows")]
[assembly: InternalsVisibleTo("WaveEngine.Project.Cli.Linux")]

namespace WaveEngine.Project.Cli
{
    public class Program
    {
        /// <summary>
        /// Parsing lives in ProgramArguments; Main only forwards the raw arguments.
        /// </summary>
        public static async Task Main(string[] args)
        {
            await new CliService().ExecuteAsync(
                new ProgramArguments(args));
        }
    }
}
