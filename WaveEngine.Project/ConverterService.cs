/*
 * Extracts zip templates from a base template folder into a project directory, replacing
 * placeholder tokens in entry paths and in the text of files with known extensions, and keeps the
 * YAML .weproj file's profile list in step with what was extracted. CreateProject extracts the
 * shared base archive, records the profiles in the .weproj, extracts the content archive into its
 * own subfolder and any requested package archives, then one archive per profile chosen by
 * platform (or profile name when the platform is "Undefined") and launcher type. AddProjectProfile
 * and RemoveProfile change an existing project in the same way, one profile at a time. Every
 * read-modify-write of the .weproj skips an optional type header line before deserializing and
 * writes it back first when it was present.
 */
using Newtonsoft.Json;
using NuGet.Versioning;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using WaveEngine.Project.Models;

namespace WaveEngine.Project
{
    public class ConverterService
    {
        /// <summary>
        /// Formatted with project and profile names, e.g. "Game" and "Windows" give
        /// "Game.Windows.sln" and, below, the folder "Game.Windows"; RemoveProfile deletes both.
        /// </summary>
        private const string SolutionTemplateName = "{0}.{1}.sln";
        private const string ProjectFolderTemplateName = "{0}.{1}";
        /// <summary>
        /// These tokens are replaced only in zip entry paths (HandlePathName), while the
        /// dollar-sign tokens below are replaced only inside text file content (HandleFile).
        /// </summary>
        private const string PathSafeProjectNameFormat = "XXsafeprojectnameXX";
        private const string PathSafeProfileNameFormat = "XXsafeprofilenameXX";
        private const string SafeProjectNameFormat = "$safeprojectname$";
        private const string SafeProfileNameFormat = "$safeprofilename$";
        private const string RandomFormat = "$random$";
        private const string VersionFormat = "$version$";
        private const string UserFormat = "$user$";

        /// <summary>
        /// Only entries whose extension, lowercased, is in this list are read as text and have
        /// their tokens replaced; every other entry is copied byte for byte.
        /// </summary>
        private static readonly string[] HandledExtensions = { ".sln", ".csproj", ".wapproj", ".md", ".cs", ".shproj", ".projitems", ".xaml", ".appxmanifest", ".weproj", ".config", ".xml", ".plist", ".json", ".html", ".js", ".wescene", ".wesc", ".wedir", ".wefx", ".wemt", ".werl", ".wesp", ".wetx" };
        /// <summary>
        /// Static, so it is read once and shared by every instance for the $user$ token.
        /// </summary>
        private static string currentUser = Environment.UserName;

        private string waveVersion = "3.0.0";
        /// <summary>
        /// Filled in as "{platform}_{launcherType}.zip" by ExistsProfile and AddProfile, so both
        /// resolve the same archive for a profile.
        /// </summary>
        private string projectTemplatePath = "{0}_{1}.zip";
        private string resourcesTemplatePath = "Content.zip";
        private string shareTemplatePath = "Base.zip";

        /// <summary>
        /// The base archive is extracted first because it can supply the .weproj that
        /// AddProfileToWeproj then reads; base, content and package archives get an empty profile
        /// name, so $safeprofilename$ is removed from their text. Returns the .weproj path.
        /// </summary>
        public string CreateProject(string directory, string name, string version, List<Models.ProjectProfile> profiles, string baseTemplatePath, params string[] aditionalPackages)
        {
            this.waveVersion = version;

            string path = this.PathCombine(directory, name);

            this.DirectoryCopy(Path.Combine(baseTemplatePath, this.shareTemplatePath), path, name, string.Empty, version);

            string weprojFilePath = this.PathCombine(path, string.Format("{0}.weproj", name));

            // The copies made by CreateNew are what the .weproj records, while the original
            // profiles still choose the template archives in the loop below.
            var newProfiles = profiles.Select(x => x.CreateNew(x.Name)).ToList();

            this.AddProfileToWeproj(weprojFilePath, newProfiles);

            DirectoryInfo dirInfo = new DirectoryInfo(path);

            // "Content.zip" gives the folder name "Content", the same value a newly created
            // .weproj stores as ResourcesPath.
            string resourcesDirectoryName = Path.GetFileNameWithoutExtension(this.resourcesTemplatePath);

            DirectoryInfo resourcesDirInfo = dirInfo.CreateSubdirectory(resourcesDirectoryName);

            this.DirectoryCopy(Path.Combine(baseTemplatePath, this.resourcesTemplatePath), resourcesDirInfo.FullName, name, string.Empty, version);

            foreach (string packageName in aditionalPackages)
            {
                // Package names without a matching zip in the template folder are skipped without
                // error.
                if (this.ExistsProjectPackage(packageName, baseTemplatePath))
                {
                    this.DirectoryCopy(Path.Combine(baseTemplatePath, packageName + ".zip"), path, name, string.Empty, version);
                }
            }

            foreach (var profile in profiles)
            {
                this.AddProfile(path, name, version, profile, profile.Name, version, baseTemplatePath);
            }

            return weprojFilePath;
        }

        /// <summary>
        /// Returns an empty list when the .weproj does not exist; a file that cannot be
        /// deserialized throws here, unlike in AddProfileToWeproj.
        /// </summary>
        public List<Models.ProjectProfile> ListProjectProfiles(string directory, string name)
        {
            string weprojFilePath = this.PathCombine(directory, string.Format("{0}.weproj", name));

            List<Models.ProjectProfile> profiles;
            if (File.Exists(weprojFilePath))
            {
                using (FileStream fs = File.OpenRead(weprojFilePath))
                {
                    this.SkipTypeHeader(fs);

                    Serializer serializer = new Serializer();
                    ProjectModel projModel = (ProjectModel)serializer.Deserialize(fs, typeof(ProjectModel));

                    profiles = projModel.Profiles;
                }
            }
            else
            {
                return new List<Models.ProjectProfile>();
            }

            return profiles;
        }

        public bool ExistsProjectPackage(string packageName, string baseTemplatePath)
        {
            return packageName != null && baseTemplatePath != null && File.Exists(Path.Combine(baseTemplatePath, packageName + ".zip"));
        }

        public void AddProjectProfile(string directory, string name, string version, Models.ProjectProfile profile, string desiredName, string baseTemplatePath)
        {
            this.waveVersion = version;
            // A null desiredName falls back to the profile's own name; the result names the
            // .weproj entry and replaces the profile-name token during extraction.
            string finalName = desiredName ?? profile.Name;
            var newProf = profile.CreateNew(finalName);
            string weprojFilePath = this.PathCombine(directory, string.Format("{0}.weproj", name));

            this.AddProfileToWeproj(weprojFilePath, new List<ProjectProfile> { newProf });
            this.AddProfile(directory, name, version, profile, finalName, version, baseTemplatePath);
        }

        /// <summary>
        /// Appends the given profiles to the existing .weproj, or to a new model when the file is
        /// missing or unreadable, then rewrites the whole file; names already present are not
        /// checked, so repeated calls add duplicate entries.
        /// </summary>
        private void AddProfileToWeproj(string weprojFilePath, List<Models.ProjectProfile> profiles)
        {
            Serializer serializer = new Serializer();
            // Members that still hold their default value are left out of the written YAML.
            serializer.Settings.EmitDefaultValues = false;

            ProjectModel project = new ProjectModel();

            project.ResourcesPath = Path.GetFileNameWithoutExtension(this.resourcesTemplatePath);

            bool hasTypeHeader = false;
            if (File.Exists(weprojFilePath))
            {
                using (FileStream fs = File.OpenRead(weprojFilePath))
                {
                    try
                    {
                        hasTypeHeader = this.SkipTypeHeader(fs);
                        ProjectModel projModel = (ProjectModel)serializer.Deserialize(fs, typeof(ProjectModel));

                        if (projModel != null)
                        {
                            project = projModel;
                        }
                    }
                    catch
                    {
                        // The unreadable file is then overwritten with the new model; if the
                        // header had already been matched before the failure, hasTypeHeader stays
                        // true and the header is still written back.
                        Trace.TraceInformation("The project file " + weprojFilePath + " can not be deserialized. A new project file will be created.");
                    }
                }
            }

            foreach (Models.ProjectProfile projectProfile in profiles)
            {
                project.Profiles.Add(projectProfile);
            }

            // File.Create truncates, so nothing of the old, possibly longer content survives; the
            // header must be written before the YAML for SkipTypeHeader to find it next time.
            using (FileStream fs = File.Create(weprojFilePath))
            {
                if (hasTypeHeader)
                {
                    this.RestoreTypeHeader(fs);
                }

                serializer.Serialize(fs, project, typeof(ProjectModel));
            }
        }

        public bool ExistsProfile(Models.ProjectProfile profile, string baseTemplatePath)
        {
            // A profile whose platform is "Undefined" is looked up by its name instead, e.g. name
            // "Web" with launcher "L" gives "Web_L.zip".
            return File.Exists(string.Format(Path.Combine(baseTemplatePath, this.projectTemplatePath), profile.Platform == "Undefined" ? profile.Name : profile.Platform, profile.LauncherType));
        }

        private void AddProfile(string path, string name, string version, Models.ProjectProfile profile, string desiredName, string waveVersion, string baseTemplatePath)
        {
            this.waveVersion = version;

            string profileTemplatePath = string.Format(Path.Combine(baseTemplatePath, this.projectTemplatePath), profile.Platform == "Undefined" ? profile.Name : profile.Platform, profile.LauncherType);

            // DirectoryCopy throws FileNotFoundException when no archive exists for this profile.
            this.DirectoryCopy(profileTemplatePath, path, name, desiredName, waveVersion);
        }

        public void RemoveProfile(string path, string name, string profileName)
        {
            // A blank name returns before anything is deleted, since it would otherwise build
            // paths such as "Game..sln" and "Game." from the templates.
            if (string.IsNullOrWhiteSpace(profileName))
            {
                return;
            }

            string solutionPath = this.PathCombine(path, string.Format(SolutionTemplateName, name, profileName));
            if (File.Exists(solutionPath))
            {
                File.Delete(solutionPath);
            }

            string projectFolder = this.PathCombine(path, string.Format(ProjectFolderTemplateName, name, profileName));
            if (Directory.Exists(projectFolder))
            {
                Directory.Delete(projectFolder, true);
            }

            string weprojFilePath = this.PathCombine(path, string.Format("{0}.weproj", name));
            if (File.Exists(weprojFilePath))
            {
                bool hasHeader;
                ProjectModel project;

                Serializer serializer = new Serializer();

                using (FileStream fs = File.OpenRead(weprojFilePath))
                {
                    hasHeader = this.SkipTypeHeader(fs);

                    project = (ProjectModel)serializer.Deserialize(fs, typeof(ProjectModel));
                }

                // Removes every entry with exactly this name, compared case-sensitively; other
                // profiles keep their order.
                project.Profiles.RemoveAll(x => x.Name == profileName);

                using (FileStream fs = File.Create(weprojFilePath))
                {
                    if (hasHeader)
                    {
                        this.RestoreTypeHeader(fs);
                    }

                    serializer.Serialize(fs, project, typeof(ProjectModel));
                }
            }
        }

        /// <summary>
        /// Extracts every archive entry under destDirName, replacing path tokens in entry names,
        /// creating parent folders as needed and overwriting existing files. Directory entries and
        /// entries named "delete_me" only cause their folder to be created; no file is written for
        /// them.
        /// </summary>
        private void DirectoryCopy(string sourceTemplateFile, string destDirName, string projectName, string profileName, string waveVersion)
        {
            if (!File.Exists(sourceTemplateFile))
            {
                throw new FileNotFoundException("Source template file does not exist or could not be found: " + sourceTemplateFile);
            }

            // The root gets a trailing separator so the prefix test below cannot accept a sibling
            // folder, e.g. root "/p/Game" would otherwise also match "/p/GameX/a.cs".
            string destRootPath = Path.GetFullPath(this.HandlePathName(destDirName, projectName, profileName));
            if (!destRootPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !destRootPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                destRootPath += Path.DirectorySeparatorChar;
            }

            using (var archive = ZipFile.OpenRead(sourceTemplateFile))
            {
                // Iterate the files stored in the archive.
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string targetFilePath = this.HandlePathName(Path.Combine(destDirName, entry.FullName), projectName, profileName);

                    // An entry whose resolved path leaves the root, such as "../x.cs", throws
                    // here; entries handled before it have already been written.
                    if (!Path.GetFullPath(targetFilePath).StartsWith(destRootPath, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException("Template entry is outside the destination directory: " + entry.FullName);
                    }

                    string directoryPath = Path.GetDirectoryName(targetFilePath);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    // ZipArchive gives you directories as entries too. But you can't stream 
                    // a directory, so you don't write anything for that entry. 
                    if (!string.IsNullOrEmpty(entry.Name) && entry.Name != "delete_me")
                    {
                        // Taken from the target path after token replacement and lowercased before
                        // lookup, so ".CS" is handled like ".cs".
                        string ext = Path.GetExtension(targetFilePath);

                        // if the file extension is from a "handled" one, we replace the name and copy it
                        // otherwise we copy the file directly (binary files).
                        using (Stream stream = entry.Open())
                        {
                            if (HandledExtensions.Contains(ext.ToLowerInvariant()))
                            {
                                // StreamReader detects a byte order mark and otherwise reads
                                // UTF-8; File.WriteAllText writes UTF-8 without one, so a source
                                // mark is not kept.
                                using (StreamReader streamReader = new StreamReader(stream))
                                {
                                    var entryContent = streamReader.ReadToEnd();
                                    this.HandleFile(targetFilePath, entryContent, projectName, profileName, waveVersion);
                                }
                            }
                            else
                            {
                                // Create truncates, so a longer existing file at this path keeps
                                // none of its old bytes.
                                using (FileStream fileStream = File.Create(targetFilePath))
                                {
                                    stream.CopyTo(fileStream);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void HandleFile(string targetFilePath, string entryContent, string projectName, string profileName, string waveVersion)
        {
            // Tokens are replaced in this order; an empty profile name simply removes
            // $safeprofilename$.
            string fileContent = new StringBuilder(entryContent)
                .Replace(SafeProjectNameFormat, projectName)
                .Replace(SafeProfileNameFormat, profileName)
                .Replace(VersionFormat, waveVersion)
                .Replace(UserFormat, currentUser).ToString();

            // Each $random$ occurrence gets its own new GUID, e.g. two occurrences become two
            // different GUIDs; the scan restarts from the beginning each pass and ends because
            // GUID text never contains "$".
            int randomIndex = fileContent.IndexOf(RandomFormat);
            while (randomIndex >= 0)
            {
                fileContent = fileContent.Remove(randomIndex, RandomFormat.Length);
                fileContent = fileContent.Insert(randomIndex, Guid.NewGuid().ToString());

                randomIndex = fileContent.IndexOf(RandomFormat);
            }

            File.WriteAllText(targetFilePath, fileContent);
        }

        /// <summary>
        /// A null name skips its replacement, while an empty string replaces the token with
        /// nothing.
        /// </summary>
        private string HandlePathName(string destDirName, string projectName = null, string profileName = null)
        {
            string destPath = destDirName;

            if (projectName != null)
            {
                destPath = destPath.Replace(PathSafeProjectNameFormat, projectName);
            }

            if (profileName != null)
            {
                destPath = destPath.Replace(PathSafeProfileNameFormat, profileName);
            }

            return destPath;
        }

        private string PathCombine(string path1, string path2)
        {
            // Results use forward slashes, e.g. "C:\p" and "Game" give "C:/p/Game".
            return Path.Combine(path1, path2).Replace('\\', '/');
        }

        /// <summary>
        /// Returns true with the stream left just after the header; otherwise moves back to where
        /// reading started so the YAML is read from its first byte. The header ends with the
        /// current platform's newline, so it only matches files whose header line uses that
        /// newline.
        /// </summary>
        private bool SkipTypeHeader(FileStream stream)
        {
            int? position;
            if (stream.CanSeek)
            {
                position = (int)stream.Position;
            }
            else
            {
                position = null;
            }

            string typeHeader = "!WaveEngine.Common.ProjectModel,WaveEngine.Common" + Environment.NewLine;
            byte[] buffer = new byte[Encoding.UTF8.GetBytes(typeHeader).Length];

            // A file shorter than the header gives a short read and counts as having no header.
            if (stream.Read(buffer, 0, buffer.Length) == buffer.Length && Encoding.UTF8.GetString(buffer) == typeHeader)
            {
                return true;
            }
            else
            {
                if (position.HasValue)
                {
                    stream.Position = position.Value;
                }

                return false;
            }
        }

        private void RestoreTypeHeader(FileStream stream)
        {
            // Writes exactly the bytes SkipTypeHeader expects, without a byte order mark, and must
            // run before the YAML is serialized.
            string typeHeader = "!WaveEngine.Common.ProjectModel,WaveEngine.Common" + Environment.NewLine;

            byte[] buffer = Encoding.UTF8.GetBytes(typeHeader);

            stream.Write(buffer, 0, buffer.Length);
        }
    }
}
