/*
 * Runs the main window. The constructor applies the Telerik Office2016 theme, fits the window's
 * size and position to the virtual screen, and subscribes to three messenger messages. Through
 * these, other code can select a navigation page, refresh which pages are enabled or visible, and
 * show message boxes. On load, a splash dialog must succeed before the buttons are enabled and the
 * serial port watcher starts. Navigation selections go through MainViewModel, which may refuse
 * them, and closing goes through its exit confirmation before settings are saved and the process
 * is ended.
 */
using Microsoft.Win32;
using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Sdmt
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The handlers below rely on DataContext being a MainViewModel; with any other value this
        /// property yields null.
        /// </summary>
        private MainViewModel ViewModel => DataContext as MainViewModel; 
        public MainWindow()
        {
            Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Telerik.Windows.Controls.Office2016Theme();
            MainViewModel.log.Info("Sdmt Started");
            InitializeComponent();
            // SizeToFit must run before MoveIntoView, because the half-size checks in MoveIntoView
            // use the clamped Height and Width.
            SizeToFit();
            MoveIntoView();

            // Each registration sends one message type from the default messenger to one handler
            // below; MainWindow_Loaded itself sends an EnableButtonsMessage, which ends up in
            // EnableButtons.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ChangePageMessage>(this, ChangeSitePageFocus);
            MainViewModel.log.Info("Changed Page Focus");
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<EnableButtonsMessage>(this, EnableButtons);
            MainViewModel.log.Info("Enabled Buttons");
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<ShowMessageBoxMessage>(this, ShowMessageBox);
            MainViewModel.log.Info("Show Message Box");
        }

        private void LanguageChanged(OptionsChangedMessage action)
        {
            var nativeDialog = !string.IsNullOrEmpty(action.Language);
        }

        private void SizeToFit()
        {
            // VirtualScreenHeight spans all monitors together, so only a window taller than the
            // whole desktop is shrunk; one that merely crosses monitors keeps its size.
            if (Height > SystemParameters.VirtualScreenHeight)
            {
                Height = SystemParameters.VirtualScreenHeight;
            }
            
            MainViewModel.log.Info("Height" + Height.ToString());
            
            if (Width > SystemParameters.VirtualScreenWidth)
            {
                Width = SystemParameters.VirtualScreenWidth;
            }
            MainViewModel.log.Info("Width" + Width.ToString());
        }

        private void MoveIntoView()
        {
            // The window is moved only when more than half of it lies past the bottom edge. For
            // example, with a virtual height of 1080, Height 600 and Top 800, 800+300=1100 exceeds
            // 1080, so Top becomes 480 and the bottom edge rests on the screen edge.
            if (Top + Height/2 > SystemParameters.VirtualScreenHeight)
            {
                Top = SystemParameters.VirtualScreenHeight - Height;
            }
            MainViewModel.log.Info("Top " + Top.ToString());

            if (Left + Width/2 > SystemParameters.VirtualScreenWidth)
            {
                Left = SystemParameters.VirtualScreenWidth  - Width;
            }
            MainViewModel.log.Info("Left " + Left.ToString());

            // Since Height was clamped first, the steps above never produce a negative Top or
            // Left; these checks pull back a window that started above or left of the 0,0 origin.
            if (Top < 0)
            {
                Top = 0;
            }
            MainViewModel.log.Info("Top " + Top.ToString());

            if (Left < 0)
            {
                Left = 0;
            }
            MainViewModel.log.Info("Left " + Left.ToString());
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When ConfirmExit returns false, the close is cancelled in the else branch, so the
            // window stays open and nothing is cleaned up or saved.
            if (ViewModel.ConfirmExit())
            {
                if(ViewModel.CurrentPageViewModel != null)
                {
                    // Cleanup must run here, because the Kill below ends the process without the
                    // usual application shutdown.
                    ViewModel.CurrentPageViewModel.Cleanup();
                }
                if (WindowState != WindowState.Minimized)
                {
                    Properties.Settings.Default.Save();
                }

                // This kills the current process only, which ends the app even if foreground
                // threads or other windows would otherwise keep it alive.
                try
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch (Exception)
                {
                    // process was terminating or can't be terminated
                }
            }
            else
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// The licence is checked on the splash screen first: without one the program closes.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the splash closes; only a true result continues, while false
            // or null shuts the application down.
            var splash = new SplashScreenView { DataContext = new SplashScreenViewModel() };
            if (splash.ShowDialog() != true)
            {
                Application.Current.Shutdown();
                return;
            }
            // EnableButtons ignores the Content value and recomputes every page from
            // ReportDataSource, so this message only triggers that refresh.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EnableButtonsMessage { Content = "License" });
            // Plugging or unplugging the instrument refreshes the port of the page shown.
            new SerialPortService(new ThreadRunner()).SerialPortWatcher();
            SitePage.IsSelected = true;
        }

        /// <summary>
        /// A navigation item shows the page of its name, unless its parameters disable it or the
        /// current page is kept: then the selection goes back.
        /// </summary>
        private void MainPanelBar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = MainPanelBar.SelectedItem as Telerik.Windows.Controls.RadNavigationViewItem;
            // An empty selection, or reselecting the page already shown, returns early. This also
            // keeps the restore below from calling ChangePage again when the restored item matches
            // the current page.
            if (item == null || item.Name == ViewModel.CurrentPageViewModel?.Name)
            {
                return;
            }
            var parameters = item.CommandParameter as MyCommandParameters;
            // ChangePage is reached only when the parameters allow it. If it returns false the
            // current page is kept, so the first removed item is reselected, or nothing when there
            // was none.
            if ((parameters != null && !parameters.IsEnabled) || !ViewModel.ChangePage(item.Name))
            {
                MainPanelBar.SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            }
        }

        private void ChangeSitePageFocus(ChangePageMessage msg)
        {
            Telerik.Windows.Controls.RadNavigationViewItem rb = null;
            // The loop stops at the first RadNavigationViewItem whose Name matches msg.Content. Items of
            // any other exact type, including subclasses, are skipped. If nothing matches, the
            // method does nothing.
            for (int i = 0; rb == null && i < MainPanelBar.Items.Count; i++)
            {
                MainViewModel.log.Info("Page " + i.ToString());
                if (MainPanelBar.Items[i].GetType() == typeof(Telerik.Windows.Controls.RadNavigationViewItem))
                {
                    Telerik.Windows.Controls.RadNavigationViewItem item = (Telerik.Windows.Controls.RadNavigationViewItem)MainPanelBar.Items[i];
                    if (item.Name == msg.Content)
                    {
                        rb = item;
                    }
                }
            }
            if (rb != null)
            {
                // Setting IsSelected changes the selection of MainPanelBar and so raises
                // MainPanelBar_SelectionChanged, which takes the same ChangePage path as a click.
                rb.IsSelected = true;
                rb.Focus();
            }
        }

        /// <summary>
        /// Recomputes every navigation item from ReportDataSource: licences set the enabled flags,
        /// the current test's Is...Active values choose which acquisition and elaboration items are
        /// visible, and the tests of the whole site decide the graph, report and Excel pages.
        /// </summary>
        private void EnableButtons(EnableButtonsMessage msg)
        {
            var test = BusinessObjects.ReportDataSource.CurrentTest;

            CalibrazioneDMT.IsEnabled = BusinessObjects.ReportDataSource.DmtLicense;

            // DMT and dissipation elaboration need both a current test with calibration and the
            // DMT licence; with no current test both stay disabled.
            var enableelab = test != null && test.HasCalibration && BusinessObjects.ReportDataSource.DmtLicense;

            AcquireDmtParams.IsEnabled = true;
            AcquireDissParams.IsEnabled = BusinessObjects.ReportDataSource.DmtLicense;
            AcquireLoadCycleParams.IsEnabled = false;

            ElabDmtParams.IsEnabled = enableelab;
            ElabDissParams.IsEnabled = enableelab;
            ElabLoadCycleParams.IsEnabled = false;
            ElabVsParams.IsEnabled = BusinessObjects.ReportDataSource.VsLicense;
            ElabVsPiParams.IsEnabled = BusinessObjects.ReportDataSource.VsLicense;
            ElabVpParams.IsEnabled = BusinessObjects.ReportDataSource.VpLicense;
            ElabVpPiParams.IsEnabled = BusinessObjects.ReportDataSource.VpLicense;

            // Every method item starts collapsed, so items of a previously shown test don't stay
            // visible; only the current test's active methods are made visible again below.
            AcquisizioneLoadCycles.Visibility = Visibility.Collapsed;
            ElaborazioneLoadCycles.Visibility = Visibility.Collapsed;

            AcquisizioneDMT.Visibility = Visibility.Collapsed;
            ElaborazioneDmt.Visibility = Visibility.Collapsed;
            CalibrazioneDMT.Visibility = Visibility.Collapsed;

            AcquisizioneDiss.Visibility = Visibility.Collapsed;
            ElaborazioneDiss.Visibility = Visibility.Collapsed;

            Inclinazione.Visibility = Visibility.Collapsed;

            AcquisizioneVs.Visibility = Visibility.Collapsed;
            ElaborazioneVs.Visibility = Visibility.Collapsed;

            AcquisizioneVsPi.Visibility = Visibility.Collapsed;
            ElaborazioneVsPI.Visibility = Visibility.Collapsed;

            AcquisizioneVp.Visibility = Visibility.Collapsed;
            ElaborazioneVp.Visibility = Visibility.Collapsed;

            AcquisizioneVpPi.Visibility = Visibility.Collapsed;
            ElaborazioneVpPI.Visibility = Visibility.Collapsed;

            // With no current test, or one whose IsEnable is false, all method items stay
            // collapsed and the graph, report and Excel pages are disabled.
            if (test == null || !test.IsEnable)
            {
                GraphPage2.IsEnabled = false;
                GraphPage3.IsEnabled = false;
                ReportPage.IsEnabled = false;
                ExcelPage.IsEnabled = false;
                return;
            }
                        
            // The Is...Active fields are compared as numbers. For Vs and Vp, 1 shows the plain
            // items, 2 shows the Pi items, and either also shows Inclinazione; for DMT only 1
            // counts.
            if (test.IsDmtActive == 1)
            {
                AcquisizioneDMT.Visibility = Visibility.Visible;
                ElaborazioneDmt.Visibility = Visibility.Visible;
                CalibrazioneDMT.Visibility = Visibility.Visible;
            }

            if (test.IsDissActive == 1)
            {
                AcquisizioneDiss.Visibility = Visibility.Visible;
                ElaborazioneDiss.Visibility = Visibility.Visible;
            }

            if (test.IsVsActive == 1)
            {
                AcquisizioneVs.Visibility = Visibility.Visible;
                ElaborazioneVs.Visibility = Visibility.Visible;
                Inclinazione.Visibility = Visibility.Visible;
            }

            if (test.IsVsActive == 2)
            {
                AcquisizioneVsPi.Visibility = Visibility.Visible;
                ElaborazioneVsPI.Visibility = Visibility.Visible;
                Inclinazione.Visibility = Visibility.Visible;
            }

            if (test.IsVpActive == 1)
            {
                AcquisizioneVp.Visibility = Visibility.Visible;
                ElaborazioneVp.Visibility = Visibility.Visible;
                Inclinazione.Visibility = Visibility.Visible;
            }

            if (test.IsVpActive == 2)
            {
                AcquisizioneVpPi.Visibility = Visibility.Visible;
                ElaborazioneVpPI.Visibility = Visibility.Visible;
                Inclinazione.Visibility = Visibility.Visible;
            }

            GraphPage.Visibility = BusinessObjects.ReportDataSource.CurrentSite.HasTest ? Visibility.Visible : Visibility.Collapsed;
            SiteGraphPage.Visibility = BusinessObjects.ReportDataSource.CurrentSite.HasMultipleTests ? Visibility.Visible : Visibility.Collapsed;

            GraphPage3.IsEnabled = false;
            GraphPage2.IsEnabled = false;
            ReportPage.IsEnabled = true;
            ExcelPage.IsEnabled = true;

            // If no test of the site has DMT, Vs or Vp active, all four pages are disabled,
            // overriding the values just set; the dissipation check below can still re-enable
            // ReportPage.
            if (BusinessObjects.ReportDataSource.CurrentSite.Tests.All(x => x.IsDmtActive==0 && x.IsVsActive==0 && x.IsVpActive==0))
            {
                GraphPage2.IsEnabled = false;
                GraphPage3.IsEnabled = false;
                ReportPage.IsEnabled = false;
                ExcelPage.IsEnabled = false;
            }

            // FolderName is checked for null first, so ListaDissipazioni is called only with a
            // folder; any entry in its list re-enables ReportPage.
            if (ReportDataSource.CurrentTest.FolderName != null && ReportDataSource.ListaDissipazioni(ReportDataSource.CurrentTest.FolderName).Count > 0)
            {
                ReportPage.IsEnabled = true;
            }

            // GraphPage2 is enabled when the current test has DMT at 1 or any nonzero Vs or Vp
            // mode.
            var graph2Cond1 = test.IsDmtActive == 1 || test.IsVsActive > 0 || test.IsVpActive > 0;
            var graph2Cond2 = test.IsDmtActive == 1 && test.IsVsActive == 0 && ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT;
            if (graph2Cond1 || graph2Cond2)
            {
                GraphPage2.IsEnabled = true;
            }

            var listOfTests = BusinessObjects.ReportDataSource.CurrentSite.Tests;
            var dmt = 0; 
            var vs = 0; 
            var vp = 0;
            // This counts over all tests of the site, not just the current one. For Vp only mode 2
            // counts, so a site whose only active method is Vp mode 1 leaves GraphPage3 disabled.
            foreach (var t in listOfTests)
            {
                dmt = t.IsDmtActive == 1 ? dmt + 1 : dmt;
                vs = t.IsVsActive > 0 ? vs + 1 : vs;
                vp = t.IsVpActive == 2 ? vp + 1 : vp;
            }
            if (dmt > 0 || vs > 0 || vp > 0)
            {
                GraphPage3.IsEnabled = true;
            } 
            
            GraphPage.Visibility = Visibility.Collapsed;
            SiteGraphPage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The page shown is left (saved or asked to save into its own site) before the new site
        /// replaces it; when the user keeps the page the site isn't opened.
        /// </summary>
        private void FileOpenCore(string filepath)
        {
            if (ViewModel.ShowSitePage())
            {
                BusinessObjects.ReportDataSource.OpenSite(filepath);
            }
        }

        private void OpenSiteBtn_Click(object sender, RoutedEventArgs e)
        {
            // The filter shows only .sdmt files; a cancelled dialog returns false or null, and
            // nothing is opened.
            var dialog = new OpenFileDialog { Filter = "SDMT|*.sdmt" };
            if (dialog.ShowDialog() == true)
            {
                FileOpenCore(dialog.FileName);
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast expects the list items to be RecentlyUsedFile; SelectedItem is null when
            // the selection is cleared, and that case is skipped.
            var fileListbox = (RecentlyUsedFile)((ListBox)e.Source).SelectedItem;
            if (fileListbox != null)
            {
                OpenSiteBtn.IsOpen = false;
                FileOpenCore(fileListbox.FilePath);
            }
        }

        private void ShowMessageBox(ShowMessageBoxMessage msg)
        {
            // Only an OK button is offered, so the result isn't read; the header, text and icon
            // all come from the message.
            MessageBox.Show(msg.Content, msg.Header, MessageBoxButton.OK, msg.Icon);
        }


        private void Inclinazione_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
