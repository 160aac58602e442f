/*
 * Plain data holder describing a package: id, version, authors, owners, description, tags and an
 * array of NuGet strings.
 */
namespace WaveEngine.Project.Models
{
    public class PackageSpecificationModel
    {
        public string Id { get; set; }

        public string Version { get; set; }

        public string Authors { get; set; }

        public string Owners { get; set; }

        public string Description { get; set; }

        public string[] Tags { get; set; }

        public string[] Nugets { get; set; }
    }
}
