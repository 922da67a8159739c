/*
 * Help window code-behind that loads its XAML layout, passes a clicked hyperlink's address to
 * Process.Start, and closes the window when OK is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Navigation;

namespace SimpleCDBurner
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : Window
    {
        public Help()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }



        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
