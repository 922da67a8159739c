/*
 * Holds app-wide state shared across pages: a string list that pages clear, and one
 * BackgroundWorker that Isotocd runs and MainWindow cancels on close.
 */
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using IMAPI2;

namespace SimpleCDBurner
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Fields
        public ObservableCollection<string> WriteList = new ObservableCollection<string>();
        public BackgroundWorker worker = new BackgroundWorker();
        #endregion Fields
    }
}
