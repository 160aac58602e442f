/*
 * Runs one command-line request about a project's profiles and prints each result to standard
 * output as a JSON line, with enums written as names. ExecuteAsync checks the parsed flags in a
 * fixed order and runs only the first one set: list, then available, then add, then remove. Every
 * branch but removal first looks up the project's installed version to find its templates folder.
 * An exception filter logs any failure and swallows it, so it never leaves ExecuteAsync.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WaveEngine.Project.Models;

namespace WaveEngine.Project.Cli
{
    public class CliService
    {
        private readonly TemplatesService templatesService;
        private readonly ConverterService converterService;
        private readonly ProjectsService projectsService;
        private readonly ILogger<CliService> logger;

        public CliService(TemplatesService templatesService, ConverterService converterService, ProjectsService projectsService, ILogger<CliService> logger)
        {
            this.templatesService = templatesService;
            this.converterService = converterService;
            this.projectsService = projectsService;
            this.logger = logger;
        }

        public async Task ExecuteAsync(ProgramArguments programArguments)
        {
            try
            {
                var project = programArguments.Project;

                if (programArguments.ListProfiles)
                {
                    // The returned version is not used here, but awaiting the call still routes
                    // its exceptions to the filter.
                    await this.projectsService.GetProjectVersionInstalled(project);
                    // The project path is split into folder and file name, so "/p/Game.weproj"
                    // reaches the converter as "/p" and "Game".
                    var profiles = this.converterService.ListProjectProfiles(Path.GetDirectoryName(project), Path.GetFileNameWithoutExtension(project));
                    foreach (var profile in profiles)
                    {
                        Console.WriteLine(JsonConvert.SerializeObject(profile, new StringEnumConverter()));
                    }

                    return;
                }

                if (programArguments.AvailableProfiles)
                {
                    var (projectVersion, _) = await this.projectsService.GetProjectVersionInstalled(project);

                    // Only templates that are enabled and whose profile exists in the version's
                    // templates folder are printed.
                    var templates = this.templatesService.GetTemplates(projectVersion.GetTemplatesFolder())
                                        .Where(x => x.IsEnabled && this.converterService.ExistsProfile(x.Profile, projectVersion.GetTemplatesFolder()));

                    foreach (var template in templates)
                    {
                        Console.WriteLine(JsonConvert.SerializeObject(template, new StringEnumConverter()));
                    }

                    return;
                }

                if (programArguments.AddProfile is not null)
                {
                    var (projectVersion, _) = await this.projectsService.GetProjectVersionInstalled(project);

                    var templates = this.templatesService.GetTemplates(projectVersion.GetTemplatesFolder());
                    // Unlike the availability listing, this match does not check IsEnabled. When
                    // no template has the requested name and an existing profile, template is null
                    // and the next line throws into the filter.
                    var template = templates.FirstOrDefault(x => x.Name == programArguments.AddProfile
                        && this.converterService.ExistsProfile(x.Profile, projectVersion.GetTemplatesFolder()));

                    this.converterService.AddProjectProfile(Path.GetDirectoryName(project), Path.GetFileNameWithoutExtension(project), projectVersion.Version, template.Profile, programArguments.ProfileName, projectVersion.GetTemplatesFolder());

                    return;
                }

                if (programArguments.RemoveProfile)
                {
                    // ProfileName is passed as given, which is null when no -name switch was
                    // supplied.
                    this.converterService.RemoveProfile(Path.GetDirectoryName(project), Path.GetFileNameWithoutExtension(project), programArguments.ProfileName);
                }
            }
            catch (Exception e) when (this.LogCliException(e, programArguments))
            {
            }
        }

        /// <summary>
        /// Runs as the exception filter before the stack unwinds. It writes a generic message to
        /// standard error, logs the exception with the raw arguments, and returns true so the empty
        /// catch handles it.
        /// </summary>
        private bool LogCliException(Exception e, ProgramArguments programArguments)
        {
            Console.Error.WriteLine($"Error accessing project weproj file. Please check that the file is correct. You can find more information in the WaveEngine Launcher log file.");
            this.logger.LogError(e, $"Exception accessing project weproj file. Arguments '{string.Join(", ", programArguments?.Arguments)}'");

            return true;
        }
    }
}
