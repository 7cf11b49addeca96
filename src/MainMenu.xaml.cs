/*
 * Opens a site file when a recent-files entry is clicked, and records paths into that list
 * whenever an LruMessage is sent through the default MvvmLight messenger.
 */
using Sdmt.BusinessObjects;
using System.Windows;
using System.Windows.Controls;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : UserControl
    {
        public MainMenu()
        {
            InitializeComponent();
            RecentFileList.MenuClick += (s, e) => FileOpenCore(e.Filepath);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LruMessage>(this, action => AddFileToLRU(action));
        }

        private void FileOpenCore(string filepath)
        {
            // The page shown is left before the site changes under it.
            if ((DataContext as ViewModel.MainViewModel)?.ShowSitePage() == true)
            {
                ReportDataSource.OpenSite(filepath);
            }
        }

        private object AddFileToLRU(LruMessage msg)
        {
           RecentFileList.InsertFile(msg.FilePath);
            // The Action registered in the constructor discards this value.
            return null;
        }

    }
}
