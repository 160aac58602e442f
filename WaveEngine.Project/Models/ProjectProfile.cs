namespace WaveEngine.Project.Models
{
    /// <summary>
    /// Project profile.
    /// </summary>
    public class ProjectProfile
    {
        /// <summary>
        /// Gets or sets the name of the profile.
        /// </summary>
        /// <value>
        /// The name of the profile.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        /// <value>
        /// The platform of the profile.
        /// </value>
        public string Platform { get; set; }

        /// <summary>
        /// Gets or sets the type of the launcher.
        /// </summary>
        /// <value>
        /// The type of the launcher.
        /// </value>
        public string LauncherType { get; set; }

        /// <summary>
        /// Gets or sets the graphics backend.
        /// </summary>
        /// <value>
        /// The graphics backend.
        /// </value>
        public string GraphicsBackend { get; set; }

        /// <summary>
        /// Gets or sets the additional effect technique combinations.
        /// </summary>
        /// <value>
        /// The additional effect technique combinations.
        /// </value>
        public string AdditionalEffectTechniqueCombinations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [compile effects].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compile effects]; otherwise, <c>false</c>.
        /// </value>
        public bool CompileEffects { get; set; }

        /// <summary>
        /// Gets or sets the alpha compression format.
        /// </summary>
        /// <value>
        /// The alpha compression format.
        /// </value>
        public string AlphaCompressionFormat { get; set; }

        /// <summary>
        /// Gets or sets the non alpha compression format.
        /// </summary>
        /// <value>
        /// The non alpha compression format.
        /// </value>
        public string NonAlphaCompressionFormat { get; set; }

        /// <summary>
        /// Creates a new project profile.
        /// </summary>
        /// <param name="name">Name of the profile.</param>
        /// <returns>A new project profile.</returns>
        public ProjectProfile CreateNew(string name)
        {
            // Copies every setting from this profile except Name, which is taken from the
            // argument. The copy is shallow, but all the fields are strings or bools.
            return new ProjectProfile
            {
                AlphaCompressionFormat = this.AlphaCompressionFormat,
                LauncherType = this.LauncherType,
                Platform = this.Platform,
                NonAlphaCompressionFormat = this.NonAlphaCompressionFormat,
                GraphicsBackend = this.GraphicsBackend,
                CompileEffects = this.CompileEffects,
                AdditionalEffectTechniqueCombinations = this.AdditionalEffectTechniqueCombinations,
                Name = name
            };
        }
    }
}
