/*
 * Landing page whose buttons and menu items each navigate to a newly created page for one task;
 * buttons and menu items with the same target behave the same way. Because a new instance is
 * created on every navigation, the Isotocd constructor runs again each time, resetting its
 * selected ISO path and clearing the shared write list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SimpleCDBurner
{
    /// <summary>
    /// Interaction logic for Start.xaml
    /// </summary>
    public partial class Start : Page
    {
        #region Constructors

        public Start()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        private void Isotocd_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isotocd());
        }

        private void Filestocd_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Filestocd());
        }

        private void Isofromcd_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isofromcd());
        }

        private void Isofromfiles_Button_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isofromfiles());
        }

        private void Filestocd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Filestocd());
        }

        private void Isotocd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isotocd());
        }

        private void Isofromcd_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isofromcd());
        }

        private void Isofromfile_Menu_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Isofromfiles());
        }

        /// <summary>
        /// ShowDialog keeps the Help window modal, blocking input to this window until it is
        /// closed.
        /// </summary>
        private void About_Menu_Click(object sender, RoutedEventArgs e)
        {
            Help h = new Help();
            h.ShowDialog();
        }

        #endregion Methods
    }
}
