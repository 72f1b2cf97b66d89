using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Web.Administration;
using TouchServer.SetupApp.Serialization;
using TouchServer.SetupApp.Utils;

namespace TouchServer.SetupApp.ViewModel
{
    /// <summary>
    /// The main window's view model: the installation found in IIS, its update and its address.
    /// </summary>
    public class ViewModel : BindableBase
    {
        private const string AntServerAddressKey = "AntServerAddress";

        /// <summary>
        /// The root folder of the installation, or null when no site in IIS holds one.
        /// </summary>
        private readonly string touchServerPath;

        private string antServerAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModel"/> class from the first IIS site
        /// whose root folder holds the installation.
        /// </summary>
        public ViewModel()
        {
            using (var serverManager = new ServerManager())
            {
                // IIS stores paths such as %SystemDrive%\inetpub\wwwroot.
                this.touchServerPath = serverManager.Sites
                    .Select(site => Environment.ExpandEnvironmentVariables(site.PhysicalPath()))
                    .FirstOrDefault(VersionInfo.IsTouchServer);
            }

            if (this.touchServerPath != null)
                this.antServerAddress = (string)FindAntServerSetting(this.LoadWebConfig())?.Attribute("value");
        }

        /// <summary>
        /// Gets or sets the address kept in the installation's web.config.
        /// </summary>
        public string AntServerAddress
        {
            get { return this.antServerAddress; }
            set { this.SetProperty(ref this.antServerAddress, value); }
        }

        /// <summary>
        /// Asks the update server named in App.config for an update of the installation, shows its
        /// message, and installs the update when one is available.
        /// </summary>
        public async Task CheckForAppUpdate()
        {
            if (this.touchServerPath == null)
                return;

            var request = new CheckUpdateRequest
            {
                AppVersion = VersionInfo.GetTouchServerVersion(this.touchServerPath),
                OS = VersionInfo.OSName(),
                OSVersion = Environment.OSVersion.Version.ToString(),
                SuiteVersion = VersionInfo.GetOcxClientVersion()
            };

            using (var client = new HttpClient())
            {
                var content = new StringContent(JsonUtil.Serialize(request), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(ConfigurationManager.AppSettings["UpdateUrl"], content);
                var result = JsonUtil.Deserialize<CheckUpdateResult>(await response.Content.ReadAsStringAsync());

                if (!string.IsNullOrEmpty(result.Message))
                    ShowMessage(result.Message);

                if (!result.Available)
                    return;

                var updateFile = Path.GetTempFileName();
                try
                {
                    File.WriteAllBytes(updateFile, await client.GetByteArrayAsync(result.Url + result.Parameters));
                    await UpdateTool.ExtractUpdate(updateFile, this.touchServerPath);
                }
                finally
                {
                    File.Delete(updateFile);
                }
            }
        }

        /// <summary>
        /// Writes the address into the installation's web.config, keeping the rest of the file.
        /// </summary>
        public void SaveTouchServer()
        {
            if (this.touchServerPath == null)
                return;

            var webConfig = this.LoadWebConfig();
            var setting = FindAntServerSetting(webConfig);
            if (setting == null)
            {
                var appSettings = webConfig.Root.Element("appSettings");
                if (appSettings == null)
                    webConfig.Root.Add(appSettings = new XElement("appSettings"));
                appSettings.Add(setting = new XElement("add", new XAttribute("key", AntServerAddressKey)));
            }

            setting.SetAttributeValue("value", this.AntServerAddress ?? string.Empty);

            // Save with a lowercase file name, as UpdateTool does
            webConfig.Save(Path.Combine(this.touchServerPath, "web.config"));
        }

        private static XElement FindAntServerSetting(XDocument webConfig)
        {
            return webConfig.Root.Elements("appSettings").Elements("add")
                .FirstOrDefault(add => (string)add.Attribute("key") == AntServerAddressKey);
        }

        /// <summary>
        /// Shows a message of the update server. The only member that names WPF, so the rest of
        /// the view model runs where WPF does not.
        /// </summary>
        private static void ShowMessage(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private XDocument LoadWebConfig()
        {
            return XDocument.Load(Path.Combine(this.touchServerPath, "web.config"));
        }
    }
}
