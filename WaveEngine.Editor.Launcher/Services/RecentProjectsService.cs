/*
 * Keeps the launcher's recent-project list as JSON in the RecentFiles setting. Each public call
 * re-reads and deserializes that setting, changes the list, and writes it back newest first,
 * capped at MaxRecentFiles. It then raises RecentProjectsChanged with the list. Adding and
 * removing also rebuild the Windows jump list, so each entry reopens this executable with the
 * project path. No list is held in memory between calls.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Shell;
using WaveEngine.Editor.Launcher.Models;
using WaveEngine.Project;

namespace WaveEngine.Editor.Launcher.Services
{
    public class RecentProjectsService
    {
        /// <summary>
        /// Applied when saving: with 201 entries, the one with the oldest LastAccess is dropped.
        /// </summary>
        private const int MaxRecentFiles = 200;

        private readonly Application currentApplication;
        private readonly string applicationPath;
        private LauncherConfiguration launcherConfig;

        public event EventHandler<List<RecentProject>> RecentProjectsChanged;

        public RecentProjectsService(Application current, LauncherConfiguration launcherConfig)
        {
            this.currentApplication = current;
            this.launcherConfig = launcherConfig;

            // Path of the running launcher executable, used as the target of every jump-list task.
            this.applicationPath = Process.GetCurrentProcess().MainModule.FileName;
        }

        public void AddProject(string project)
        {
            var recentProjects = this.GetCurrentRecentProjects();

            // Paths match by exact string equality, so the same file spelled differently gets its
            // own entry.
            var newRecentProject = recentProjects.FirstOrDefault(x => x.Path == project);
            if (newRecentProject == null)
            {
                newRecentProject = new RecentProject
                {
                    Path = project,
                    IsPinned = false
                };
                // New projects go to the front; an existing entry keeps its position and pinned
                // state and only gets a fresh LastAccess.
                recentProjects.Insert(0, newRecentProject);
            }

            newRecentProject.LastAccess = DateTimeOffset.UtcNow;

            this.SaveCurrentRecentFiles(recentProjects);
            this.UpdateJumpList(recentProjects);
            // Listeners get the list in its in-memory order, with a new entry first; the saved
            // copy is the sorted, trimmed one.
            this.RecentProjectsChanged?.Invoke(this, recentProjects);
        }

        public void RemoveProject(string project)
        {
            var recentProjects = this.GetCurrentRecentProjects();
            // Removes every entry with this path; nothing is saved or raised when none matched.
            if (recentProjects.RemoveAll(x => x.Path == project) > 0)
            {
                this.SaveCurrentRecentFiles(recentProjects);
                this.UpdateJumpList(recentProjects);
                this.RecentProjectsChanged?.Invoke(this, recentProjects);
            }
        }

        /// <summary>
        /// Unknown paths are ignored, and pinning leaves the jump list unchanged.
        /// </summary>
        public void SetProjectAsPinned(string project, bool isPinned)
        {
            var recentProjects = this.GetCurrentRecentProjects();
            var recentProject = recentProjects.FirstOrDefault(x => x.Path == project);
            if (recentProject != null)
            {
                recentProject.IsPinned = isPinned;
                this.SaveCurrentRecentFiles(recentProjects);
                this.RecentProjectsChanged?.Invoke(this, recentProjects);
            }
        }

        public bool ExistsProject(string project)
        {
            return this.GetCurrentRecentProjects().Any(x => x.Path == project);
        }

        public List<RecentProject> GetCurrentRecentProjects()
        {
            // A JSON null deserializes to null and is replaced by an empty list.
            return JsonConvert.DeserializeObject<List<RecentProject>>(this.launcherConfig.Settings.RecentFiles) ?? new List<RecentProject>();
        }

        private void SaveCurrentRecentFiles(List<RecentProject> recentProjects)
        {
            // Sorting by LastAccess before Take makes the cap keep the most recent entries; pinned
            // entries get no special treatment here.
            this.launcherConfig.Settings.RecentFiles = JsonConvert.SerializeObject(recentProjects.OrderByDescending(x => x.LastAccess).Take(MaxRecentFiles));
        }

        private void UpdateJumpList(List<RecentProject> recentProjects)
        {
            // Deferred query; it is enumerated by whichever branch below consumes it.
            var updateProjects = recentProjects.Select(x => this.GetJumpListProjectItem(x.Path));

            var jumpList = JumpList.GetJumpList(this.currentApplication);
            if (jumpList == null)
            {
                // The constructor's two false flags turn off the shell's own frequent and recent
                // categories, leaving only these tasks.
                jumpList = new JumpList(updateProjects, false, false);
                JumpList.SetJumpList(this.currentApplication, jumpList);
            }
            else
            {
                // Replacing all items and then calling Apply pushes the new list to the shell.
                jumpList.JumpItems.Clear();
                jumpList.JumpItems.AddRange(updateProjects);
                jumpList.Apply();
            }
        }

        private JumpTask GetJumpListProjectItem(string project)
        {
            // The project path is quoted in Arguments, so a path with spaces reaches the launcher
            // as one argument.
            return new JumpTask
            {
                Title = Path.GetFileName(project),
                ApplicationPath = this.applicationPath,
                Arguments = $"\"{project}\"",
                WorkingDirectory = Path.GetDirectoryName(this.applicationPath),
                CustomCategory = "Recent",
                Description = $"{Path.GetFileName(project)} ({project})"
            };
        }
    }
}
