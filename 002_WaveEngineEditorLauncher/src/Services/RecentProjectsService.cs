using System;
using System.Collections.Generic;
using System.Linq;
using WaveEngine.Editor.Launcher.Models;

namespace WaveEngine.Editor.Launcher.Services
{
    public partial class RecentProjectsService
    {
        public event EventHandler<List<RecentProject>> RecentProjectsChanged;

        /// <summary>
        /// Re-adding a known path unpins it and refreshes its access time instead of adding a
        /// duplicate entry.
        /// </summary>
        public void AddProject(string project)
        {
            var currentList = this.GetCurrentRecentProjects();
            // Paths are compared with ordinal, case-sensitive equality, so the same folder in a
            // different case counts as a separate project.
            var found = currentList.FirstOrDefault(x => x.Path.Equals(project));
            if (found != null)
            {
                found.IsPinned = false;
                // An existing entry gets UTC time, while a new entry is built from local
                // DateTime.Now, which carries the local offset.
                found.LastAccess = DateTimeOffset.UtcNow;
            }
            else
            {
                currentList.Add(
                        new RecentProject()
                        {
                            Path = project,
                            IsPinned = false,
                            LastAccess = DateTime.Now,
                        });
            }

            this.UpdateRecentProjects(currentList);
        }

        /// <summary>
        /// Unknown paths are ignored and raise no list update.
        /// </summary>
        public void RemoveProject(string project)
        {
            var currentList = this.GetCurrentRecentProjects();
            var found = currentList.FirstOrDefault(x => x.Path.Equals(project));
            if (found != null)
            {
                currentList.Remove(found);
                this.UpdateRecentProjects(currentList);
            }
        }

        /// <summary>
        /// Pinning or unpinning also counts as an access, so the entry's LastAccess moves to now.
        /// </summary>
        public void SetProjectAsPinned(string project, bool isPinned)
        {
            var currentList = this.GetCurrentRecentProjects();
            var found = currentList.FirstOrDefault(x => x.Path.Equals(project));
            if (found != null)
            {
                found.IsPinned = isPinned;
                found.LastAccess = DateTimeOffset.UtcNow;

                this.UpdateRecentProjects(currentList);
            }
        }

        public bool ExistsProject(string project)
        {
            var currentList = this.GetCurrentRecentProjects();
            var found = currentList.FirstOrDefault(x => x.Path.Equals(project));
            return found != null;
        }
    }
}
