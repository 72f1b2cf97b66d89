/*
 * Applies an update zip to a folder on a background task and keeps the folder's authentication
 * mode. The mode is read from any existing Web.Config, only the archive's TouchServer/ subtree is
 * extracted over the folder, and the mode is written back before the config is saved as
 * web.config.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace TouchServer.SetupApp.Utils
{
    public static class UpdateTool
    {
        public static Task ExtractUpdate(string srcZipFile, string dstFolder)
        {
            return Task.Run(delegate
            {
                var authenticationPath = Path.Combine(dstFolder, "Web.Config");

                // Save the web.config auth mode for current installation to be restored after update
                bool existingConfig = false;
                string authMode = string.Empty;
                // With no prior config, the extracted one is saved unchanged. A missing
                // authentication element or mode attribute throws and faults the task.
                if (File.Exists(authenticationPath))
                {
                    XDocument webConfig = XDocument.Load(authenticationPath);
                    existingConfig = true;
                    authMode = webConfig.Root.Element("system.web")
                        .Element("authentication")
                        .Attribute("mode").Value;
                }

                // The archive is closed before the config is reloaded. If extraction leaves no
                // config in dstFolder, the load below throws.
                using (var zipArchive = ZipFile.OpenRead(srcZipFile))
                    ExtractArchive(zipArchive, dstFolder);

                // Restore auth mode, which gets overwritten by extracting the update
                XDocument extractedConfig = XDocument.Load(authenticationPath);
                if (existingConfig)
                {
                    extractedConfig.Root.Element("system.web")
                        .Element("authentication")
                        .Attribute("mode").Value = authMode;
                }

                // Save with a lowercase file name
                extractedConfig.Save(Path.Combine(dstFolder, "web.config"));
            });
        }

        private static void ExtractArchive(ZipArchive zipArchive, string dstFolder)
        {
            var basePath = Path.GetFullPath(dstFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var basePrefix = basePath + Path.DirectorySeparatorChar;

            // Extract all entries below the TouchServer folder
            foreach (var entry in zipArchive.Entries)
            {
                // The prefix test ignores case and the prefix is stripped by length, so
                // "TOUCHSERVER/bin/a.dll" extracted into C:\site becomes C:\site\bin\a.dll. All
                // other entries are skipped.
                if (!entry.FullName.ToLowerInvariant().StartsWith(@"touchserver/"))
                    continue;

                var filename = Path.GetFullPath(Path.Combine(dstFolder, entry.FullName.Remove(0, "TouchServer/".Length)));
                var trimmed = filename.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // An entry is skipped when its resolved path is neither the folder itself nor
                // below it, as with "TouchServer/../x".
                if (!string.Equals(trimmed, basePath, StringComparison.OrdinalIgnoreCase) &&
                    !filename.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                    continue;

                // An empty Name marks a directory entry. For a file, its parent directory is
                // created first, and any existing copy is overwritten.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(filename);
                }
                else
                {
                    var dir = Path.GetDirectoryName(filename);
                    Directory.CreateDirectory(dir);
                    entry.ExtractToFile(filename, true);
                }
            }
        }
    }
}
