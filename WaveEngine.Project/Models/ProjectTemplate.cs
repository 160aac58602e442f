namespace WaveEngine.Project.Models
{
    /// <summary>
    /// Represents a project template.
    /// </summary>
    public class ProjectTemplate
    {
        /// <summary>
        /// Gets or sets the name of the template.
        /// </summary>
        /// <value>
        /// The name of the template.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a short descriotion of the template.
        /// </summary>
        /// <value>
        /// The description of the template.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the tags of the template.
        /// </summary>
        /// <value>
        /// The tags of the template.
        /// </value>
        public string[] Tags { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the template package is already added to the project.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the template package is already added; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the template package is required.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the template package is required; otherwise, <c>false</c>.
        /// </value>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets the profile attached to the template project.
        /// </summary>
        /// <value>
        /// The project template.
        /// </value>
        public ProjectProfile Profile { get; set; }

        /// <summary>
        /// Checks whether a given template project has same platform.
        /// </summary>
        /// <param name="projectProfile">The project template.</param>
        /// <returns>Whether the projects have same platform.</returns>
        public bool IsSamePlatform(ProjectTemplate projectProfile)
        {
            // Both templates must have a non-null Profile, or this throws. Only LauncherType and
            // Platform are compared. The graphics backend and the compression formats are ignored.
            return projectProfile.Profile.LauncherType == this.Profile.LauncherType &&
                projectProfile.Profile.Platform == this.Profile.Platform;
        }
    }
}
