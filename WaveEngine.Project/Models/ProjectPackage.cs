namespace WaveEngine.Project.Models
{
    /// <summary>
    /// Represents a package included in the project.
    /// </summary>
    public class ProjectPackage
    {
        /// <summary>
        /// Gets or sets the id of the package.
        /// </summary>
        /// <value>
        /// The id of the package.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the version of the package.
        /// </summary>
        /// <value>
        /// The version of the package.
        /// </value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the local path of the package.
        /// </summary>
        /// <value>
        /// The local path of the package.
        /// </value>
        public string LocalPath { get; set; }
    }
}
