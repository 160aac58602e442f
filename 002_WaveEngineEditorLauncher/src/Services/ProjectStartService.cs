using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using WaveEngine.Project;
using WaveEngine.Project.Models;

namespace WaveEngine.Editor.Launcher.Services
{
    /// <summary>
    /// Starts the editor and waits until it reports on standard output that it has started.
    /// </summary>
    public class ProjectStartService
    {
        public string LauncherPath { get; set; }

        public string AppModelId { get; set; }

        public async Task StartProject(string editorPath, string project)
        {
            var editorFileInfo = new FileInfo(editorPath);
            var assembly = Assembly.GetExecutingAssembly();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

            var editorFolder = editorFileInfo.Directory.Name;
            // ProductVersion must parse as a Version, or this throws before the process starts.
            var editorVersion = new Version(fileVersionInfo.ProductVersion);
            var startToken = $"launcher://{editorFolder}/{editorVersion}@";

            var arguments = $"--project \"{project}\"";

            // Nothing ever sets this to false or fails it, so if the token never appears, or the
            // process exits first, the await never completes.
            var startTCS = new TaskCompletionSource<bool>();
            var process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = editorPath;
            process.StartInfo.Arguments = arguments;
            process.OutputDataReceived += (s, ea) =>
            {
                if (ea.Data?.StartsWith(startToken) == true)
                {
                    startTCS.TrySetResult(true);
                }
            };

            // The output handler has to be attached before BeginOutputReadLine, or early lines
            // could be missed.
            process.Start();
            process.BeginOutputReadLine();

            var successfullyStarted = await startTCS.Task.ConfigureAwait(false);
            if (!successfullyStarted)
            {
                throw new Exception("Could not start the WaveEngine editor.");
            }
        }
    }
}
