/*
 * Shows a window listing the licenses found on this machine and lets the user choose which one the
 * application uses. UpdateLicensesGrid builds the rows: it logs into a HASP key through
 * Aladdin.HASP, reads key and feature data as XML, turns each key into a LicensesData row, adds
 * one row per USB license and binds the new collection to the grid. Checking a row unchecks the
 * others and saves its Id through Options, after which messenger messages ask the splash screen
 * and about view to refresh. The window also listens for messages to rebuild the grid or close,
 * and on close may run the software license check again and shut the application down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Globalization;
using Aladdin.HASP;
using GalaSoft.MvvmLight.Messaging;
using Sdmt.Classes;
using Sdmt.ViewModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace Sdmt.View
{
    /// <summary>
    /// Lógica de interacción para LicensesManager.xaml
    /// </summary>
    public partial class LicensesManager : Window
    {
        /// <summary>
        /// Read by Window_Closed: true means the license check runs again and can shut the
        /// application down. The CloseLicensesManager message sets it, and each USB license row
        /// overwrites it with the opposite of its Enabled, so the last USB row listed decides.
        /// </summary>
        private bool CloseApplication = true;
        /// <summary>
        /// Cast view of the DataContext that the machine-signature and install buttons call into.
        /// </summary>
        private LicensesManagerViewModel ViewModel => this.DataContext as LicensesManagerViewModel;

        public LicensesManager()
        {
            // Setting the owner keeps this window above the main window and minimizes it along
            // with it.
            this.Owner = Application.Current.MainWindow;

            InitializeComponent();
            // Open LicencesManager
            MainViewModel.LicensesManagerOpen = true;

            TxtLicensNotFound.Visibility = Visibility.Hidden;

            this.AutomaticLicense.IsChecked = Options.GetAutomaticLicense();

            // Update License Grid
            UpdateLicensesGrid(new ObservableCollection<LicensesData>(), false);

            // Initialize Mensaje
            Messenger.Default.Unregister<Classes.Messages>(this);

            // Unregistering first leaves this window with a single Messages handler, so each
            // message calls Action once.
            Messenger.Default.Register<Classes.Messages>(this, (action) =>
            {
                Action(action);
            });
        }

        private void OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            var element = LicensesGrid.Columns[0].GetCellContent(e.Row);
            if (element is CheckBox check)
            {
                if(e.Row.Item is LicensesData item)
                {
                }
            }
        }

        /// <summary>
        /// Dispatches on the message Type string; any other Type is ignored. For
        /// CloseLicensesManager the Close flag is stored before Close() because Window_Closed reads
        /// it.
        /// </summary>
        private void Action(Classes.Messages Action)
        {
            if(Action.Type == "LicensesManagerRefresh")
            {
                MainViewModel.log.Info("------- Refresh License Manager -------");
                // Update License Grid
                UpdateLicensesGrid(new ObservableCollection<LicensesData>(), false);
            }
            else if (Action.Type == "CloseLicensesManager")
            {
                this.CloseApplication = Action.Close;
                this.Close();
            }
        }

        /// <summary>
        /// Keeps at most one row enabled: every other row is cleared, the grid redraws and the
        /// choice is saved at once through Button_Click, which ignores its arguments. Any exception
        /// is logged and the selection is left as far as it got.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is CheckBox checkbox)
                {
                    if (checkbox.DataContext is LicensesData item)
                    {
                        var collection = this.LicensesGrid.ItemsSource as IEnumerable<LicensesData>;
                        if (collection != null)
                        {
                            foreach (LicensesData i in collection)
                            {
                                if (i != item)
                                {
                                    i.Enabled = false;
                                }
                            }
                        }
                        // LicensesData raises no change notifications, so without this refresh the
                        // cleared checkboxes would still show as checked.
                        LicensesGrid.Items.Refresh();
                        EnableButton.IsEnabled = true;
                        Button_Click(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                MainViewModel.log.Info("OnChecked EXCEPTION: ", ex);
            }
        }

        // Update License Grid
        private void UpdateLicensesGrid(ObservableCollection<LicensesData> LastData, bool update)
        {
            // Every caller passes a new empty collection as LastData, and it is bound at the end.
            // On a first call ItemsSource is null, so nothing is cleared; any exception, including
            // an ItemsSource that is not an ObservableCollection, is logged and ends the rebuild
            // with the grid left as it was at that point.
            try
            {
                // Logs
                MainViewModel.log.Info("============== LICENSE MANAGER ===============");
                var collection = (ObservableCollection<LicensesData>)this.LicensesGrid.ItemsSource;
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(collection);
                MainViewModel.log.Info(" License Grid Source $" + json);

                if (collection != null)
                {
                    collection.RemoveAll();
                }

                // Saved licens ID
                string LicID = Options.getIdConsumer();
                // Rows go straight into the caller's collection; those whose Id equals LicID, the
                // Id saved by Button_Click, start enabled so the saved choice shows checked.
                ObservableCollection<LicensesData> data = LastData;

                LicInfo hasp_info = new LicInfo();

                // The using block disposes the Hasp handle after the key query. Logins that report
                // an expired feature or VMDetected still read key data so those licenses are
                // listed; VMDetected is matched by its status name.
                using (Hasp hasp = new Hasp())
                {
                    HaspStatus login_status = hasp.Login(VendorCode.Code);
                    string st = login_status.ToString();

                    MainViewModel.log.Info("UpdateLicenseGrid --> Hasp Status --> " + st);
                    if (login_status == HaspStatus.StatusOk ||
                        login_status == HaspStatus.FeatureExpired ||
                        st == "VMDetected")
                    {
                        string info = null;
                        // GetInfo fills info with XML shaped by the format template: one hasp
                        // element per key with id, type and production_date, and feature children
                        // with id, usable and license. Its status is only logged; if info stays
                        // null, XElement.Parse throws and the catch below ends the rebuild.
                        HaspStatus login_status_2 = Hasp.GetInfo(
                            "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> <haspscope/> ",
                            "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                            "<haspformat root=\"hasp_info\">" +
                            " <hasp>" +
                            "  <attribute name=\"id\" />" +
                            "  <attribute name=\"type\" />" +
                            "  <attribute name=\"production_date\" />" +
                            "  <feature>" +
                            "   <attribute name=\"id\" />" +
                            "   <attribute name=\"usable\" />" +
                            "   <attribute name=\"license\" />" +
                            " </feature>" +
                            " </hasp>" +
                            "</haspformat>",
                            VendorCode.Code, ref info);

                        MainViewModel.log.Info("info --->");
                        MainViewModel.log.Info(info);
                        MainViewModel.log.Info($"status: {login_status_2}");

                        TxtLicensNotFound.Visibility = (Visibility.Hidden);

                        MainViewModel.log.Info("Saved ID: " + LicID);

                        hasp_info = new LicInfo();

                        // One row is built per hasp element, even when none of its features
                        // matches a module.
                        var OdHasp = XElement.Parse(info).Elements("hasp");

                        foreach (var hasp_element in OdHasp)
                        {
                            LicensesData d1 = new LicensesData();

                            // license  ---------- ID Key ¿?
                            string id = hasp_element.Attribute("id").Value;
                            string productionTime = hasp_element.Attribute("production_date").Value;

                            d1.Id = id;
                            d1.Enabled = LicID == id;

                            var nhasp_elements = hasp_element.Elements("feature").Select(el => el);

                            DateTime actual = DateTime.Now;
                            Log.Wl($"features\r\n{nhasp_elements}");
                            foreach (var ss in nhasp_elements)
                            {
                                int fnid = (int)ss.Attribute("id");
                                // Only feature ids defined in Modules fill the row; each matching
                                // feature overwrites Type, dates and Status, so the last one in
                                // the XML wins.
                                if (Enum.IsDefined(typeof(Modules), fnid))
                                {
                                    // license type
                                    string LicenseType = ss.Attribute("license_type").Value;
                                    d1.Type = "Software";
                                    // expiration or trial
                                    string shortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                    // Times are seconds from 1 January 1970, so exp_date 86400
                                    // gives 2 January 1970. TimeSpan.Days truncates toward zero,
                                    // so a license that expired 12 hours ago gives Days 0 and
                                    // stays Valid until a full day has passed.
                                    if (LicenseType == "expiration")
                                    {
                                        int sec = int.Parse((string)ss.Attribute("exp_date"), CultureInfo.CurrentCulture);
                                        DateTime timer = new DateTime(1970, 1, 1);
                                        DateTime d2 = timer.AddSeconds(sec);
                                        d1.ExpirationDate = d2.ToString(shortDatePattern, CultureInfo.CurrentCulture);
                                        d1.StartDate = new DateTime(1970, 1, 1).AddSeconds((int)hasp_element.Attribute("production_date")).ToString(shortDatePattern, CultureInfo.CurrentCulture); 
                                        TimeSpan spandate = d2 - actual;

                                        if (spandate.Days < 0)
                                        {
                                            d1.Status = "Expired";
                                        }
                                        else
                                        {
                                            d1.Status = "Valid";
                                        }
                                    }
                                    else if (LicenseType == "trial")
                                    {
                                        // Trial end is start plus total_time seconds. The start
                                        // comes from time_start, else the LicInfo production date,
                                        // else the key's production_date attribute; for example
                                        // start 0 with total_time 2592000 ends on 31 January 1970.
                                        int seconds = int.Parse((string)ss.Attribute("total_time"), CultureInfo.CurrentCulture);

                                        DateTime? startUtc = null;
                                        int startSeconds;
                                        if (int.TryParse((string)ss.Attribute("time_start"), System.Globalization.NumberStyles.Integer, CultureInfo.CurrentCulture, out startSeconds))
                                        {
                                            startUtc = new DateTime(1970, 1, 1).AddSeconds(startSeconds);
                                            d1.StartDate = new DateTime(1970, 1, 1).AddSeconds(startSeconds).ToString(shortDatePattern, CultureInfo.CurrentCulture);
                                        }
                                        else if (hasp_info.Hasp.ProductionDate.HasValue)
                                        {
                                            startUtc = hasp_info.Hasp.ProductionDate.Value;
                                            d1.StartDate = hasp_info.Hasp.ProductionDate.Value.ToString(shortDatePattern, CultureInfo.CurrentCulture);
                                        }
                                        else if (int.TryParse(productionTime, System.Globalization.NumberStyles.Integer, CultureInfo.CurrentCulture, out startSeconds))
                                        {
                                            startUtc = new DateTime(1970, 1, 1).AddSeconds(startSeconds);
                                            d1.StartDate = new DateTime(1970, 1, 1).AddSeconds(startSeconds).ToString(shortDatePattern, CultureInfo.CurrentCulture);
                                        }

                                        // With no start found, this feature adds no dates or
                                        // status to the row.
                                        if (startUtc.HasValue)
                                        {
                                            d1.ExpirationDate = startUtc.Value.AddSeconds(seconds).ToString(shortDatePattern, CultureInfo.InvariantCulture);
                                            TimeSpan spandate = startUtc.Value.AddSeconds(seconds) - actual;

                                            if (spandate.Days < 0)
                                            {
                                                d1.Status = "Expired";
                                            }
                                            else
                                            {
                                                d1.Status = "Valid";
                                            }
                                        }
                                    }
                                }
                            }

                            data.Add(d1);
                        }
                    }
                }

                // USB licenses are added after the key rows; only entries with HasUsbLicense
                // become rows.
                foreach (var l in UsbLicense.GetAllLicenses())
                {
                    if (l.HasUsbLicense)
                    {
                        var lic = l.UsbLicense;
                        LicensesData d1 = new LicensesData { Id = l.UsbLicense.LicenseCode };

                        // Type
                        d1.Type = "USB";

                        // Expiration
                        d1.ExpirationDate = lic.ExpirationDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);

                        // start 
                        d1.StartDate = lic.RegistrationDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);

                        // Status
                        if ((lic.ExpirationDate - DateTime.Today).Days >= 0)
                        {
                            d1.Status = "Valid";
                        }
                        else
                        {
                            d1.Status = "Expired";
                        }

                        // enabled 
                        d1.Enabled = LicID == l.UsbLicense.LicenseCode;
                        CloseApplication = !d1.Enabled;

                        data.Add(d1);
                    }
                }

                // Visible when neither source gave a row and Collapsed otherwise, replacing the
                // Hidden set on the login path above.
                if (data.Count == 0)
                {
                    TxtLicensNotFound.Visibility = (Visibility.Visible);
                }
                else
                {
                    TxtLicensNotFound.Visibility = (Visibility.Collapsed);
                   
                }

                // Binding the new collection replaces the rows, and Button_Click and OnChecked
                // later read this collection back.
                LicensesGrid.ItemsSource = data;
            }
            catch (Exception ex)
            {
                MainViewModel.log.Info("Update License Grid EXCEPTION: ", ex);
            }
        }

        /// <summary>
        /// Always clears the open flag. With CloseApplication true and no splash screen, the
        /// license check runs again and a failure shuts the application down; with the splash
        /// screen open it is asked to refresh instead; otherwise nothing else happens.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Close LicencesManager
            MainViewModel.LicensesManagerOpen = false;

            if (this.CloseApplication && !MainViewModel.SplashScreenOpen)
            {
                SplashScreenViewModel viewModel = new SplashScreenViewModel();
                if (!viewModel.CheckSoftwareLicense(false))
                {
                    Application.Current.Shutdown();
                }
            }
            else if(MainViewModel.SplashScreenOpen)
            {
                Messenger.Default.Send<Messages>(new Messages { Type = "SplashScreenRefresh" });
            }
        }

        /// <summary>
        /// Saves the Id of the enabled row; if several are enabled, the last one in the grid is
        /// stored, and with none the text "null" is stored. An empty grid returns early without
        /// saving or sending refresh messages; the wait cursor is reset on both paths.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            ObservableCollection<LicensesData> collection1 = (ObservableCollection<LicensesData>)this.LicensesGrid.ItemsSource;
            if (collection1.Count == 0)
            {
                    Mouse.OverrideCursor = null;
                    return;
            }
            bool Selected = false;
            // Save selected License
            foreach (var i in collection1)
            {
                if (i.Enabled)
                {
                    Options.setIdConsumer(i.Id);
                    Selected = true;
                }
            }

            if (!Selected)
            {
                Options.setIdConsumer("null");
            }
            Mouse.OverrideCursor = null;

            // Both views are told to re-read the saved license.
            Messenger.Default.Send<Messages>(new Messages { Type = "SplashScreenRefresh" });
            Messenger.Default.Send<Messages>(new Messages { Type = "AboutRefresh" });
        }

        /// <summary>
        /// Both buttons hand the work to the view model.
        /// </summary>
        private void MachineSignatureBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SignatureMachineCommand();
        }

        private void InstallLicenseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.InstallLicense();
        }

        /// <summary>
        /// Stores the toggle state in MainViewModel.AutomaticLicense, treating an unset state as
        /// false. Turning it on saves the option and lets a new SplashScreenViewModel pick a
        /// license; either way the grid is rebuilt and the enable button stays disabled until a row
        /// is checked again.
        /// </summary>
        private void OnAutomaticLicense(object sender, RoutedEventArgs e)
        {
            if (sender is RadToggleSwitchButton button)
            {
                MainViewModel.AutomaticLicense = button.IsChecked ?? false;

                if (button.IsChecked == true)
                {
                    Options.SetAutomaticLicense(true);
                    SplashScreenViewModel viewModel = new SplashScreenViewModel();
                    viewModel.AutomaticSetLicense(false);
                }
                else
                {
                    Options.SetAutomaticLicense(false);
                }

                // Update License Grid
                UpdateLicensesGrid(new ObservableCollection<LicensesData>(), false);
                EnableButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Row checkboxes are disabled while automatic license mode is on, so a license is picked
        /// by hand only in manual mode; the flag is read when each checkbox loads.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (MainViewModel.AutomaticLicense)
                {
                    checkBox.IsEnabled = false;
                }
                else
                {
                    checkBox.IsEnabled = true;
                }
            }
        }
    }

    // Classe must be PUBLIC for binding!
    public class LicensesData
    {
        /// <summary>
        /// Enabled marks the chosen row: it is set when Id equals the saved id, and Button_Click
        /// reads it to save that Id. Dates are stored as already formatted strings.
        /// </summary>
        public bool Enabled { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
        public string ExpirationDate { get; set; }
        public string StartDate { get; set; }
        public string Status { get; set; }
    }
}
