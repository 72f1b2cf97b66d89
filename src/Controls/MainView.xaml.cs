using System.Windows.Controls;

namespace TouchServer.SetupApp.Controls
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Builds the view declared in MainView.xaml, whose only named element is the antServerAdd
        /// text box.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }
    }
}
