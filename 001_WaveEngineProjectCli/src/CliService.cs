using System;
using System.Linq;
using System.Threading.Tasks;
using WaveEngine.Project.Models;
using WaveEngine.Project.Services;

namespace WaveEngine.Project.Cli
{
    public partial class CliService
    {
        /// <summary>
        /// Listing profiles ends the run; adding or removing a profile stops the run only when that
        /// step reports failure, otherwise the project is still opened and printed.
        /// </summary>
        public async Task ExecuteAsync(ProgramArguments programArguments)
        {
            Console.WriteLine($"WaveEngine.Project.Cli v{ThisAssembly.AssemblyVersion} built using WaveEngine.Project v{ThisAssembly.AssemblyNuGetPackageVersions("WaveEngine.Project")} for scripting WaveEngine Project.");
            Console.WriteLine($"(c) 2019-{DateTime.Now.Year} WaveEngine Team. All rights reserved.");
            Console.WriteLine("");

            if (programArguments.ListProfiles)
            {
                this.ShowSupportedProfiles();
                return;
            }

            if (!string.IsNullOrEmpty(programArguments.AddProfile))
            {
                // A failed add returns before any removal or project loading is attempted.
                if (!this.AddProfile(programArguments.AddProfile))
                {
                    return;
                }
            }

            if (programArguments.RemoveProfile)
            {
                if (!this.RemoveProfile(programArguments.ProfileName))
                {
                    return;
                }
            }

            // Declared outside the try so the finally block can dispose it even when opening or
            // printing throws.
            IWaveProjectService? waveProjectService = null;

            try
            {
                var projectVersion = new WaveEngineVersion();
                // Without an installed engine there is no service to create, so the run stops
                // before the factory is called.
                if (!projectVersion.IsInstalled)
                {
                    Console.WriteLine("WaveEngine not installed");
                    return;
                }

                waveProjectService = WaveProjectService.Factory.Create(projectVersion);
                (bool, string) tryOpenResult = await waveProjectService.TryOpenWaveEngineProjectAsync(programArguments.Project);
                // Item1 is the success flag and Item2 the failure detail; the project properties
                // are read only after a successful open.
                if (tryOpenResult.Item1 == false)
                {
                    Console.WriteLine($"Error trying to open the project. Details: {tryOpenResult.Item2}");
                    return;
                }

                Console.WriteLine($"WaveEngine version: {projectVersion.MsBuildInformationalVersion}");
                Console.WriteLine($"TargetFramework: {waveProjectService.Project.TargetFramework}");
                Console.WriteLine($"OutputPath: {waveProjectService.Project.OutputPath}");
                Console.WriteLine($"RootNamespace: {waveProjectService.Project.RootNamespace}");
                // Values are joined with " , ", so two configurations print as "Debug , Release".
                Console.WriteLine($"Configurations: {string.Join(" , ", waveProjectService.Project.Configurations)}");
                Console.WriteLine($"Platforms: {string.Join(" , ", waveProjectService.Project.Platforms)}");
            }
            catch (Exception ex)
            {
                // Any exception from loading or printing is reported as one line instead of ending
                // the process with a stack trace.
                Console.WriteLine($"Error: {ex.Message}");
            }
            finally
            {
                waveProjectService?.Dispose();
            }
        }
    }
}
