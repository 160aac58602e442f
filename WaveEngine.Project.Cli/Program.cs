/*
 * Entry point that registers the services as singletons, parses the raw arguments and runs a
 * single CliService request. The container builds CliService from the three services and a typed
 * logger. An empty argument array throws during parsing, outside CliService's filter.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace WaveEngine.Project.Cli
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<ProjectsService>();
            services.AddSingleton<ConverterService>();
            services.AddSingleton<TemplatesService>();
            services.AddSingleton<CliService>();
            services.AddSingleton<WaveVersionService>();
            var serviceProvider = services.BuildServiceProvider();
            var programArguments = new ProgramArguments(args);

            await serviceProvider.GetRequiredService<CliService>().ExecuteAsync(programArguments);
        }
    }
}
