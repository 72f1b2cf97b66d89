/*
 * Finds a site's or application's folder on disk through its "/" application and its "/" virtual
 * directory. First throws InvalidOperationException if either is missing.
 */
using Microsoft.Web.Administration;
using System.Linq;

namespace TouchServer.SetupApp.Utils
{
    public static class ServerManagerExtensions
    {
        public static string PhysicalPath(this Site site)
        {
            return PhysicalPath(site.Applications.First(a => a.Path == "/"));
        }

        public static string PhysicalPath(this Application app)
        {
            return app.VirtualDirectories.First(d => d.Path == "/").PhysicalPath;
        }
    }
}
