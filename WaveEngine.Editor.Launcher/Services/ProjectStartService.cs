/*
 * Lets the user pick a .weproj file and opens a project in a given editor executable. StartProject
 * checks that the file exists and asks ProjectsService for the project's installed version. It
 * then looks for a running editor that was started with the same executable and arguments. If one
 * is found, it is brought to the front. Otherwise a new editor is started with an extra random
 * token, and the call waits until the editor prints that token or exits. LauncherPath and
 * AppModelId are read into the editor arguments on each call.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WaveEngine.Editor.Launcher.Properties;
using WaveEngine.Project;

namespace WaveEngine.Editor.Launcher.Services
{
    public class ProjectStartService
    {
        private readonly ProjectsService projectsService;
        public string LauncherPath { get; set; }

        public string AppModelId { get; set; }

        public ProjectStartService(ProjectsService projectsService)
        {
            this.projectsService = projectsService;
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled or returns no file name.
        /// </summary>
        public string OpenProjectDialog()
        {
            var openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = false,
                Title = Resources.OpenProjectFile_DialogTitle,
                Filter = "WaveEngine Project (*.weproj)|*.weproj"
            };

            if (openFileDialog.ShowDialog() == true && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                return openFileDialog.FileName;
            }

            return null;
        }

        public async Task StartProject(string editorPath, string project)
        {
            // This check sits outside the try, so a missing file surfaces as this plain exception
            // rather than the wrapped one in the catch below.
            if (!File.Exists(project))
            {
                throw new Exception("The project file does not exist.");
            }

            try
            {
                // The returned version is not used here; an exception from this call goes to the
                // catch below and stops the launch.
                await this.projectsService.GetProjectVersionInstalled(project);

                // These arguments, without the token, are what a running editor's command line is
                // matched against.
                var arguments = $"-p \"{project}\" -appId \"{this.AppModelId}\" -launcherPath \"{this.LauncherPath}\"";

                var processes = Process.GetProcesses();
                // A match needs IsEditor to pass and a command line that starts with the quoted
                // editor path, a space and these arguments; a prefix test is used because a
                // started editor also carries the -token suffix.
                var existingEditorProcess = processes.FirstOrDefault(x => this.IsEditor(editorPath, x) && WinServices.GetCommandLine(x)?.StartsWith($"\"{editorPath}\" {arguments}") == true);
                // Every Process object from GetProcesses except the match is disposed here; the
                // match is disposed by the using below.
                foreach (var other in processes.Where(x => x != existingEditorProcess))
                {
                    other.Dispose();
                }

                if (existingEditorProcess != null)
                {
                    using (existingEditorProcess)
                    {
                        WinServices.BringProcessToFront(existingEditorProcess);
                    }
                }
                else
                {
                    var folder = Path.GetDirectoryName(editorPath);
                    // A new GUID per launch, so only output from this editor instance can complete
                    // the wait.
                    var startToken = Guid.NewGuid().ToString();

                    using (var process = new Process
                    {
                        StartInfo =
                        {
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            WorkingDirectory = folder,
                            FileName = editorPath,
                            Arguments = $"{arguments} -token {startToken}",
                            RedirectStandardOutput = true, // Needed to get process stdout
                            RedirectStandardError = true, // Needed to prevent process hang on some exception
                        },
                        EnableRaisingEvents = true
                    })
                    {
                        // Completed by whichever comes first: the token line sets true, process
                        // exit sets an exception; TrySet makes the later one a no-op.
                        var startTCS = new TaskCompletionSource<bool>();

                        process.OutputDataReceived += (s, ea) =>
                        {
                            // Any other line is sent to Trace, including the null Data raised when
                            // the output stream closes.
                            if (ea.Data == startToken)
                            {
                                startTCS.TrySetResult(true);
                            }
                            else
                            {
                                Trace.TraceInformation(ea.Data);
                            }
                        };

                        // An editor that exits before printing the token has failed to start.
                        process.Exited += (s, ea) => startTCS.TrySetException(new Exception("The editor process exited before it started."));

                        process.ErrorDataReceived += (s, ea) =>
                        {
                            if (ea.Data != null)
                            {
                                Trace.TraceError(ea.Data);
                            }
                        };

                        // If Start returns false, nothing is awaited and the method returns
                        // without error.
                        if (process.Start())
                        {
                            // Asynchronous reading starts only after Start, and the handlers above
                            // are already attached, so no line is missed by them.
                            process.BeginOutputReadLine();
                            process.BeginErrorReadLine();

                            // Wait until editor process is OK
                            await startTCS.Task.ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"The project '{project}' using editor '{editorPath}' can not be opened. {ex}");
                // Every failure after the file check ends here: the version lookup, process
                // matching, start, or an early exit. The original exception becomes the inner
                // exception.
                throw new Exception($"The editor process '{editorPath}' can not be started.", ex);
            }
        }

        private bool IsEditor(string editorPath, Process process)
        {
            try
            {
                // Exact, case-sensitive comparison of the module path with editorPath. Reading
                // MainModule can throw for some processes, and those count as non-editors.
                return process.ProcessName == Path.GetFileNameWithoutExtension(editorPath) &&
                    process.MainModule.FileName == editorPath;
            }
            catch
            {
                return false;
            }
        }
    }
}
