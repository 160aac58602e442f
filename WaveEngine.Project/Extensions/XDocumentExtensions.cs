/*
 * Reads a project XML document and yields package references and their version strings, limited to
 * a fixed list of package ids. ExtractNugetsVersions builds on ExtractNugetsPackageReferences, so
 * both use the same filter. Elements are matched by local name only, so namespaced and plain
 * project files are treated alike, and both queries are lazy and run again each time they are
 * enumerated.
 */
namespace WaveEngine.Project.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    internal static class XDocumentExtensions
    {
        /// <summary>
        /// Package ids the reference filter accepts; the check is an exact, case-sensitive match,
        /// so a reference written as "waveengine.common" is skipped.
        /// </summary>
        internal static string[] WhiteList = new[]
        {
            "WaveEngine.Mathematics",
            "WaveEngine.Common",
            "WaveEngine.Framework",
            "WaveEngine.Assets",
            "WaveEngine.Components",
            "BulletSharpPInvoke",
            "WaveEngine.Bullet",
            "WaveEngine.Platform",
            "WaveEngine.Editor.Extension",
            "WaveEngine.Forms",
            "WaveEngine.UWPView",
            "WaveEngine.WPF",
            "WaveEngine.SDL",
            "WaveEngine.GTK",
            "WaveEngine.iOSView",
            "WaveEngine.AndroidView",
            "WaveEngine.Web",
            "WaveEngine.XAudio2",
            "WaveEngine.OpenAL",
            "WaveEngine.Targets",
            "WaveEngine.Targets.Windows",
            "WaveEngine.Targets.UWP",
            "WaveEngine.Targets.iOS",
            "WaveEngine.Targets.Android",
            "WaveEngine.Targets.Mac",
            "WaveEngine.Targets.NetCore",
            "WaveEngine.Targets.Linux",
            "WaveEngine.Targets.Web",
            "WaveEngine.CodeScenes",
            "WaveEngine.DirectX11",
            "WaveEngine.OpenGL",
            "WaveEngine.Metal",
            "WaveEngine.Vulkan",
            "WaveEngine.DirectX12",
            "WaveEngine.OpenGL.Common",
            "WaveEngine.OpenGLES",
            "WaveEngine.WebGL",
            "WaveEngine.HLSLEverywhere",
            "VuforiaSharp",
            "WaveEngine.Vuforia",
            "WaveEngine.Networking",
            "WaveEngine.NoesisGUI",
            "WaveEngine.MixedReality",
            "WaveEngine.OpenVR",
            "WaveEngine.OpenXR",
            "WaveEngine.ImGui"
        };

        internal static IEnumerable<XElement> ExtractNugetsPackageReferences(this XDocument doc)
        {
            // Walks only the root Project, its direct ItemGroup children, then their direct
            // PackageReference children. The id comes from the Include attribute, else from a
            // child Include element; a reference with neither has a null id and is dropped.
            return doc.Elements()
                .Where(x => x.Name.LocalName == "Project")
                .SelectMany(x => x.Elements())
                .Where(x => x.Name.LocalName == "ItemGroup")
                .SelectMany(x => x.Elements())
                .Where(x => x.Name.LocalName == "PackageReference")
                .Where(x => WhiteList.Contains(x.Attribute("Include")?.Value ?? x.Elements().FirstOrDefault(y => y.Name.LocalName == "Include")?.Value));
        }

        internal static IEnumerable<string> ExtractNugetsVersions(this XDocument doc)
        {
            return ExtractNugetsPackageReferences(doc).Select(x =>
            {
                var version = x.Attribute("Version")?.Value;

                // The Version attribute wins; a child Version element is read only when the
                // attribute is absent.
                if (version == null)
                {
                    var versionElement = x.Elements().FirstOrDefault(y => y.Name.LocalName == "Version");

                    if (versionElement == null)
                    {
                        // A reference with no version in either form yields a null entry rather
                        // than being skipped, so results stay one-to-one with matched references.
                        return null;
                    }

                    version = versionElement.Value;
                }

                return version;
            });
        }
    }
}
