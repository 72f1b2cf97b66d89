/*
 * True when MajorVersion under the InetStp registry key is 7 or more, so 10 gives true and 6 gives
 * false.
 */
using Microsoft.Win32;

namespace TouchServer.SetupApp.Utils
{
    public static class IIsDetect
    {
        public static bool IsInstalled()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp"))
                {
                    int majorVersion = (int)key.GetValue("MajorVersion");
                    return majorVersion >= 7;
                }
            }
            catch
            {
                // A missing key or value throws on access or on the cast, which gives false.
                return false;
            }
        }
    }
}
