namespace WaveEngine.Project.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Project model.
    /// </summary>
    public class ProjectModel
    {
        /// <summary>
        /// Gets or sets the resources path.
        /// </summary>
        /// <value>
        /// The resources path.
        /// </value>
        public string ResourcesPath { get; set; }

        /// <summary>
        /// Gets or sets the profiles of the project.
        /// </summary>
        /// <value>
        /// The project profiles.
        /// </value>
        public List<ProjectProfile> Profiles { get; set; } = new List<ProjectProfile>();

        /// <summary>
        /// Gets or sets the external packages.
        /// </summary>
        /// <value>
        /// The external packages.
        /// </value>
        public List<ProjectPackage> Packages { get; set; } = new List<ProjectPackage>();
    }
}
