using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using TouchServer.SetupApp.Utils;
using TouchServer.SetupApp.ViewModel;

namespace TouchServer.SetupApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // Both checks run before InitializeComponent, so a missing prerequisite ends the
            // process before any window content is built.
            if (!IIsDetect.IsInstalled())
            {
                MessageBox.Show("Internet Information Services must be installed", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);

                // Environment.Exit stops the process from inside the constructor, so the window is
                // never shown; the exit code is 0 even on this error path.
                Environment.Exit(0);
            }

            if (VersionInfo.GetOcxClientVersion() == null)
            {
                MessageBox.Show("You dont have a MELMETIX Client installed.", "Error",
                   MessageBoxButton.OK,
                   MessageBoxImage.Error);

                Environment.Exit(0);
            }

            this.InitializeComponent();

            // The view model must be set before CheckForAppUpdate and before any close click,
            // since both handlers cast DataContext to ViewModel.
            this.DataContext = new ViewModel.ViewModel();
            ((ViewModel.ViewModel)this.DataContext).CheckForAppUpdate();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Called when [title bar click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void OnTitleBarClick(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which is why this handles
            // MouseLeftButtonDown.
            this.DragMove();
        }

        /// <summary>
        /// Called when [close mouse down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void OnCloseMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((ViewModel.ViewModel)this.DataContext).SaveTouchServer();
            this.Close();
            // Marks the click handled so it does not bubble up to the title bar's drag handler.
            e.Handled = true;
        }
        #endregion Methods
    }
}
