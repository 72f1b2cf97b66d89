/*
 * Reads version and identity details from installed files, the registry and WMI. Each lookup
 * returns a fallback instead of throwing, except OSName, whose WMI errors propagate.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace TouchServer.SetupApp.Utils
{
    public static class VersionInfo
    {
        public static string GetOcxClientVersion()
        {
            const string TouchServerClassIdPath = @"CLSID\{A5F47C1E-7E6F-4A5C-9449-FD0B5119AA1C}\InProcServer32";
            try
            {
                using (var serverKey = Registry.ClassesRoot.OpenSubKey(TouchServerClassIdPath))
                if(serverKey != null)
                {
                    // The key's default value holds the DLL path. A missing key gives null, and
                    // any failure is swallowed, which also gives null.
                    var dllpath = serverKey.GetValue("").ToString();
                    return FileVersionInfo.GetVersionInfo(dllpath).FileVersion;
                }
            }
            catch
            {
            }

            return null;
        }

        public static string GetTouchServerVersion(string path)
        {
            try
            {
                path = Path.Combine(path, @"bin\TouchServer.dll");
                return FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
            catch
            {
                return "0.0.0.0";
            }
        }

        public static bool IsTouchServer(string path)
        {
            try
            {
                path = Path.Combine(path, @"bin/TouchServer.dll");
                if(File.Exists(path))
                {
                    // True only when the DLL exists and its company name, lowercased, contains a
                    // fixed marker. A null company name throws and gives false.
                    return FileVersionInfo.GetVersionInfo(path).CompanyName.ToLowerInvariant().Contains("melmetix");
                }
            }
            catch
            {
            }

            return false;

        }

        public static string OSName()
        {
            // Returns the Caption of the first WMI object found, or null if that value is not a
            // string. "Unknown" is returned only when the query finds nothing.
            using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("Select Caption from Win32_OperatingSystem"))
            using (ManagementObjectCollection managementObjects = managementObjectSearcher.Get())
                foreach (ManagementObject managementObject in managementObjects)
                    return managementObject["Caption"] as string;
            return "Unknown";
        }
    }
}
