// Stand-in for IIS's Microsoft.Web.Administration, which ships with IIS: only the members this
// project calls. It reads the sites from IIS's own applicationHost.config, where IIS keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        public ServerManager()
        {
            var path = Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), "system32", "inetsrv", "config", "applicationHost.config");
            this.Sites = XDocument.Load(path).Root.Elements("system.applicationHost").Elements("sites").Elements("site")
                .Select(site => new Site(site)).ToList();
        }

        public IList<Site> Sites { get; }

        /// <summary>
        /// Does nothing in this stub, whereas the real ServerManager releases the configuration
        /// resources it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class Site
    {
        internal Site(XElement site)
        {
            this.Applications = site.Elements("application").Select(app => new Application(app)).ToList();
        }

        public IList<Application> Applications { get; }
    }

    public sealed class Application
    {
        internal Application(XElement app)
        {
            this.Path = (string)app.Attribute("path");
            this.VirtualDirectories = app.Elements("virtualDirectory").Select(dir => new VirtualDirectory(dir)).ToList();
        }

        public string Path { get; }

        public IList<VirtualDirectory> VirtualDirectories { get; }
    }

    public sealed class VirtualDirectory
    {
        internal VirtualDirectory(XElement dir)
        {
            this.Path = (string)dir.Attribute("path");
            this.PhysicalPath = (string)dir.Attribute("physicalPath");
        }

        public string Path { get; }

        public string PhysicalPath { get; }
    }
}
