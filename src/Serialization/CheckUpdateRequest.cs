namespace TouchServer.SetupApp.Serialization
{
    /// <summary>
    /// Describes the installed system sent in an update check.
    /// </summary>
    public class CheckUpdateRequest
    {
        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        public string AppVersion { get; set; }
        /// <summary>
        /// Gets or sets the os.
        /// </summary>
        /// <value>
        /// The os.
        /// </value>
        public string OS { get; set; }
        /// <summary>
        /// Gets or sets the os version.
        /// </summary>
        /// <value>
        /// The os version.
        /// </value>
        public string OSVersion { get; set; }
        /// <summary>
        /// Gets or sets the suite version.
        /// </summary>
        /// <value>
        /// The suite version.
        /// </value>
        public string SuiteVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [framework45].
        /// </summary>
        /// <value>
        /// <c>true</c> if [framework45]; otherwise, <c>false</c>.
        /// </value>
        public bool? Framework45 { get; set; }
    }
}
