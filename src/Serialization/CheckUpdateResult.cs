namespace TouchServer.SetupApp.Serialization
{
    /// <summary>
    /// Reply to an update check; Url and Parameters together form the download address.
    /// </summary>
    public class CheckUpdateResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether updates are available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if available; otherwise, <c>false</c>.
        /// </value>
        public bool Available { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message sent by the server, in case of an error.
        /// </value>
        public string Message { get; set; }
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL where the downloads can be fetched from.
        /// </value>
        public string Url { get; set; }
        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters which should be appended to the end of the download URL.
        /// </value>
        public string Parameters { get; set; }
    }
}
