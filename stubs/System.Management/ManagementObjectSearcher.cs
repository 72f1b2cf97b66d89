// Stand-in for WMI's System.Management, Windows' own service: only the members this project calls.
// Win32_OperatingSystem answers this machine's operating system name as its Caption.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var results = new ManagementObjectCollection();
            if (this.queryString.IndexOf("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase) < 0)
                return results;

            const string OsRelease = "/etc/os-release", PrettyName = "PRETTY_NAME=";
            var caption = File.Exists(OsRelease)
                ? File.ReadLines(OsRelease).Where(line => line.StartsWith(PrettyName)).Select(line => line.Substring(PrettyName.Length).Trim('"')).FirstOrDefault()
                : null;
            results.Add(new ManagementObject(caption ?? Environment.OSVersion.VersionString));
            return results;
        }

        public void Dispose()
        {
        }
    }

    // Holds no handles here; Dispose is there for the callers' using blocks.
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly string caption;

        internal ManagementObject(string caption)
        {
            this.caption = caption;
        }

        public object this[string propertyName] => propertyName == "Caption" ? this.caption : null;
    }
}
