/*
 * Hosts the page navigation and, when the window closes, requests cancellation of the app-wide
 * worker if a burn is running; CancelAsync only sets CancellationPending, which the work must
 * check itself.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using IMAPI2;


namespace SimpleCDBurner
{
    public partial class MainWindow : NavigationWindow
    {
        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        private void NavigationWindow_Closed(object sender, EventArgs e)
        {
            if ((Application.Current as App).worker.IsBusy == true)
            {
                (Application.Current as App).worker.CancelAsync();
            }
        }

        #endregion Methods
    }
}
