/*
 * Loads the configured package sources once and shares the result. GetSourcesAsync caches a single
 * task that merges the default URIs into the saved list, builds a source for each valid URI and
 * initializes them all concurrently. Subclasses supply the default list, the saved list and
 * saving. AddSource and RemoveSource save the list, drop the cached task so the next
 * GetSourcesAsync call reloads, and raise SourcesChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WaveEngine.Project.Models;

namespace WaveEngine.Project
{
    public abstract class WaveSourcesService
    {
        public event EventHandler SourcesChanged;

        /// <summary>
        /// This task is shared by every caller until it is cleared by a failure, an add or a
        /// remove.
        /// </summary>
        private Task<IEnumerable<WaveEngineSource>> getSourcesTask;

        public Task<IEnumerable<WaveEngineSource>> GetSourcesAsync()
        {
            if (this.getSourcesTask == null)
            {
                this.getSourcesTask = this.InnerGetSourcesAsync();
            }

            return this.getSourcesTask;
        }

        public abstract List<string> GetDefaultSources();

        public abstract List<string> GetSourcesUri();

        public abstract void SaveSourcesUri(List<string> sources);

        private async Task<IEnumerable<WaveEngineSource>> InnerGetSourcesAsync()
        {
            try
            {
                List<string> defaultSourcesUri = this.GetDefaultSources();

                List<string> currentSourcesUri = this.GetSourcesUri();

                // The query is lazy, so each default is checked against the list as AddRange grows
                // it. A default listed twice is therefore added once.
                IEnumerable<string> missingSources = defaultSourcesUri.Where(x => !currentSourcesUri.Contains(x));

                if (missingSources.Any())
                {
                    currentSourcesUri.AddRange(missingSources);
                    // Missing defaults are re-added and saved on every load, so removing a default
                    // source lasts only until the next reload.
                    this.SaveSourcesUri(currentSourcesUri);
                }

                // Ignore errors Uri sources
                WaveEngineSource[] currentSources = currentSourcesUri.Select(x => WaveEngineSource.TryCreateFromUri(x)).Where(x => x != null).ToArray();

                // Sources initialize in parallel, and a throw from any of them faults the whole
                // load.
                await Task.WhenAll(currentSources.Select(x => x.InitilizeAsync()));

                return currentSources;
            }
            catch (Exception) when (this.CleanCurrentTask())
            {
                // Never run
                return null;
            }
        }

        public async Task<WaveEngineSource> AddSource(string uri)
        {
            // The source is created and initialized before anything is saved, so a URI that fails
            // either step is never saved.
            WaveEngineSource source = WaveEngineSource.CreateFromUri(uri);

            await source.InitilizeAsync();

            List<string> currentSources = this.GetSourcesUri();

            currentSources.Add(uri);

            this.SaveSourcesUri(currentSources);

            this.CleanCurrentTask();        

            this.SourcesChanged?.Invoke(this, EventArgs.Empty);

            return source;
        }

        public void RemoveSource(WaveEngineSource source)
        {
            List<string> currentSources = this.GetSourcesUri();

            // Removes every saved entry equal to the source's URI.
            currentSources.RemoveAll(x => x == source.Uri);

            this.SaveSourcesUri(currentSources);

            this.CleanCurrentTask();

            this.SourcesChanged?.Invoke(this, EventArgs.Empty);
        }

        private bool CleanCurrentTask()
        {
            this.getSourcesTask = null;

            return false;
        }
    }
}
