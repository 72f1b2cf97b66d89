/*
 * Exercises the setup app against a fake IIS built in a temporary folder. Each test gets its own
 * root folder, and pointing the windir variable at that root has two effects: the ServerManager
 * stub reads the applicationHost.config that Install writes there, and the sites' %windir% paths
 * expand into the root. Install builds the installed site and Zip builds an update archive.
 * UpdateServer.Program.Serve answers the view model's update check on a local port. The registry
 * test writes real keys and removes them afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Win32;
using TouchServer.SetupApp.Utils;
using Xunit;

// The tests share the registry and the windir variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TouchServer.SetupApp.Tests
{
    public class SetupTests : IDisposable
    {
        /// <summary>
        /// A fresh random folder for each test instance, which Dispose deletes with everything in
        /// it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Kept so Dispose can restore the variable; it is null when windir is unset, and
        /// SetEnvironmentVariable with null then removes the variable again.
        /// </summary>
        private readonly string windir = Environment.GetEnvironmentVariable("windir");

        public SetupTests()
        {
            Directory.CreateDirectory(this.root);
            Environment.SetEnvironmentVariable("windir", this.root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("windir", this.windir);
            Directory.Delete(this.root, true);
        }

        [Fact]
        public void StartChecksReadIisVersionAndClientControlFromRegistry()
        {
            const string InetStp = @"Software\Microsoft\InetStp";
            const string ClassId = @"CLSID\{A5F47C1E-7E6F-4A5C-9449-FD0B5119AA1C}";
            try
            {
                // IsInstalled is expected to be false with no InetStp key, still false at
                // MajorVersion 6, and true from 7.
                Assert.False(IIsDetect.IsInstalled());
                using (var key = Registry.LocalMachine.CreateSubKey(InetStp))
                    key.SetValue("MajorVersion", 6);
                Assert.False(IIsDetect.IsInstalled());
                using (var key = Registry.LocalMachine.CreateSubKey(InetStp))
                    key.SetValue("MajorVersion", 7);
                Assert.True(IIsDetect.IsInstalled());

                // The client version is expected to be null until the class id's InProcServer32
                // default value names a file, here the test assembly, whose version the test
                // expects to be 1.0.0.0.
                Assert.Null(VersionInfo.GetOcxClientVersion());
                using (var key = Registry.ClassesRoot.CreateSubKey(ClassId + @"\InProcServer32"))
                    key.SetValue("", typeof(SetupTests).Assembly.Location);
                Assert.Equal("1.0.0.0", VersionInfo.GetOcxClientVersion());
            }
            finally
            {
                // Passing false lets cleanup succeed even when an assertion failed before the keys
                // were created.
                Registry.LocalMachine.DeleteSubKeyTree(InetStp, false);
                Registry.ClassesRoot.DeleteSubKeyTree(ClassId, false);
            }
        }

        [Fact]
        public async Task CheckForAppUpdateInstallsOnlyANewerVersionAndKeepsTheAuthenticationMode()
        {
            var site = this.Install();
            var zip = this.Zip();
            var before = File.ReadAllText(Path.Combine(site, "web.config"));

            using (UpdateServer.Program.Serve(8080, zip, "1.0.0.0"))
                await new ViewModel.ViewModel().CheckForAppUpdate();
            Assert.False(File.Exists(Path.Combine(site, "new.txt")));
            // Checked as exact text: an update that is not available must leave web.config as it
            // was.
            Assert.Equal(before, File.ReadAllText(Path.Combine(site, "web.config")));

            using (UpdateServer.Program.Serve(8080, zip, "2.0.0.0"))
                await new ViewModel.ViewModel().CheckForAppUpdate();
            Assert.Equal("new", File.ReadAllText(Path.Combine(site, "new.txt")));
            // The archive's Web.Config says Forms, yet the installed mode must stay Windows.
            Assert.Equal("Windows", AuthenticationMode(site));
            // Nothing may land in the root. TouchServer/../climbed.txt, mapped onto the site
            // folder, would resolve to root/climbed.txt. The download itself goes to
            // Path.GetTempFileName, which places it outside this root.
            Assert.Equal(new[] { "other", "site", "system32", "update.zip" },
                Directory.GetFileSystemEntries(this.root).Select(Path.GetFileName).OrderBy(name => name));
            // The other site must still hold only its copied dll, so the update touched no folder
            // but its own.
            Assert.Single(Directory.GetFiles(Path.Combine(this.root, "other"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task FirstInstallKeepsTheArchivesAuthenticationMode()
        {
            var folder = Directory.CreateDirectory(Path.Combine(this.root, "first")).FullName;
            await UpdateTool.ExtractUpdate(this.Zip(), folder);
            // With no web.config in the folder there is nothing to keep, so the archive's Forms is
            // expected.
            Assert.Equal("Forms", AuthenticationMode(folder));
        }

        [Fact]
        public void SaveTouchServerWritesTheAddressThatTheViewModelLoads()
        {
            var site = this.Install();

            // Install's applicationHost.config lets the constructor find the site, and the
            // initializer sets the address before the save.
            new ViewModel.ViewModel { AntServerAddress = "ant.example:9000" }.SaveTouchServer();

            // A second view model reads the address back from web.config in its constructor.
            Assert.Equal("ant.example:9000", new ViewModel.ViewModel().AntServerAddress);
            Assert.Equal("Windows", AuthenticationMode(site));
        }

        /// <summary>
        /// Resolved only on its first call, and it is called only on Unix, so Windows runs never
        /// load libc.
        /// </summary>
        [DllImport("libc")]
        private static extern int symlink(string target, string linkPath);

        private static string WebConfig(string mode)
        {
            // Just enough configuration for AuthenticationMode to read.
            return "<configuration><system.web><authentication mode=\"" + mode + "\" /></system.web></configuration>";
        }

        private static string AuthenticationMode(string folder)
        {
            // Throws when any of these elements or the attribute is missing, which fails the test.
            return XDocument.Load(Path.Combine(folder, "web.config")).Root.Element("system.web").Element("authentication").Attribute("mode").Value;
        }

        /// <summary>
        /// Writes IIS's configuration with a site of another company before the installation's
        /// site, whose web.config has mode Windows, and returns the installation's folder.
        /// </summary>
        private string Install()
        {
            foreach (var site in new[] { "other", "site" })
            {
                // The two folders differ only in the assembly copied as bin/TouchServer.dll, so
                // which site the view model picks rests on that file.
                var dll = site == "other" ? typeof(FactAttribute).Assembly.Location : typeof(SetupTests).Assembly.Location;
                File.Copy(dll, Path.Combine(Directory.CreateDirectory(Path.Combine(this.root, site, "bin")).FullName, "TouchServer.dll"));
            }

            File.WriteAllText(Path.Combine(this.root, "site", "web.config"), WebConfig("Windows"));

            // UpdateTool reads Web.Config and writes web.config: one file on Windows, made one here.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                symlink("web.config", Path.Combine(this.root, "site", "Web.Config"));
            // Lands where the ServerManager stub looks once windir is the root. The Other site is
            // listed first, so the view model's search must pass over it.
            var config = Directory.CreateDirectory(Path.Combine(this.root, "system32", "inetsrv", "config")).FullName;
            File.WriteAllText(Path.Combine(config, "applicationHost.config"),
                "<configuration><system.applicationHost><sites>" +
                "<site name=\"Other\"><application path=\"/\"><virtualDirectory path=\"/\" physicalPath=\"%windir%/other\" /></application></site>" +
                "<site name=\"TouchServer\"><application path=\"/\"><virtualDirectory path=\"/\" physicalPath=\"%windir%/site\" /></application></site>" +
                "</sites></system.applicationHost></configuration>");
            return Path.Combine(this.root, "site");
        }

        /// <summary>
        /// An update whose TouchServer folder holds a Web.Config with mode Forms and a new file,
        /// beside an entry outside that folder and one that climbs out of it.
        /// </summary>
        private string Zip()
        {
            // Written into the root, which is why update.zip appears in the root listing that the
            // update test checks.
            var zip = Path.Combine(this.root, "update.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (var entry in new[] { "TouchServer/Web.Config", "TouchServer/new.txt", "outside.txt", "TouchServer/../climbed.txt" })
                {
                    // Every entry gets the text new, except the Web.Config, which gets a
                    // configuration with mode Forms.
                    using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
                        writer.Write(entry.EndsWith(".Config") ? WebConfig("Forms") : "new");
                }
            }

            return zip;
        }
    }
}
