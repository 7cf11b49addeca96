/*
 * Runs the splash screen's startup sequence: an update check, then the license check that decides
 * which of the three modules (DMT, S-Wave, P-Wave) may run. The license data comes from the Hasp
 * runtime or from a USB license, and the result is written both into bindable properties for the
 * splash view and into the shared ReportDataSource flags. The Loaded command calls
 * SplashScreenLoaded, which picks one of three paths: automatic selection across all keys
 * (AutomaticSetLicense), the stored USB license (ManualSetLicense), or the software key
 * (CheckSoftwareLicense, which falls back to the manual path when it fails). CloseSplashCommand
 * then turns those flags into the dialog result. Helper methods download the installer to read its
 * version, and they report the state of the SCHANNEL protocols.
 */
using Aladdin.HASP;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Deployment.WindowsInstaller;
using Newtonsoft.Json;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.View;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using WPFCustomMessageBox;
using static Sdmt.Ldk;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// View model for the splash window. Every bindable property follows the same pattern: it
    /// raises PropertyChanged only when the new value differs from the stored one, so setting the
    /// same value twice notifies the view only once.
    /// </summary>
    public class SplashScreenViewModel : MyViewModelBase
    {
        private string version = "";
        private string build = "";
        /// <summary>
        /// Filled through the out parameter of Utilities.ProgramVersion in the constructor. That
        /// call writes the field directly, so no AllUsers change notification is raised for it.
        /// </summary>
        private bool allUsers = false;
        private string licensedTo;
        private string company;
        private string location;
        private string licenseId;
        /// <summary>
        /// Starts true, so CloseSplash depends only on the module flags unless the view clears it.
        /// </summary>
        private bool acceptLicense = true;
        private bool missingLicense = false;
        private string keyStatus = "";
        /// <summary>
        /// Starts true, and nothing in this class changes it.
        /// </summary>
        private bool keyError = true;
        /// <summary>
        /// The license type strings and the expiration dates below stay null until one of the
        /// license paths fills them. A null date means no date is known for that module.
        /// </summary>
        private string dmtLicenseType = null;
        private string vsLicenseType = null;
        private string vpLicenseType = null;
        private DateTime? dmtExpirationDate = null;
        private DateTime? vsExpirationDate = null;
        private DateTime? vpExpirationDate = null;
        /// <summary>
        /// The Has* flags are cleared at the start of SplashScreenLoaded. They are set per module
        /// found, and the software path then forces all three to true.
        /// </summary>
        private bool hasDmt = false;
        private bool hasVs = false;
        private bool hasVp = false;
        public string Version
        {
            get { return version; }
            set
            {
                if (version != value)
                {
                    version = value;
                    RaisePropertyChanged("Version");
                }
            }
        }
        public string Build
        {
            get { return build; }
            set
            {
                if (build != value)
                {
                    build = value;
                    RaisePropertyChanged("Build");
                }
            }
        }
        public bool AllUsers
        {
            get { return allUsers; }
            set
            {
                if (allUsers != value)
                {
                    allUsers = value;
                    RaisePropertyChanged("AllUsers");
                }
            }
        }
        public string LicensedTo
        {
            get { return licensedTo; }

            set
            {
                if (licensedTo != value)
                {
                    licensedTo = value;
                    RaisePropertyChanged("LicensedTo");
                }
            }
        }
        public string Company
        {
            get { return company; }

            set
            {
                if (company != value)
                {
                    company = value;
                    RaisePropertyChanged("Company");
                }
            }
        }
        public string Location
        {
            get { return location; }

            set
            {
                if (location != value)
                {
                    location = value;
                    RaisePropertyChanged("Location");
                }
            }
        }
        public string LicenseId
        {
            get { return licenseId; }

            set
            {
                if (licenseId != value)
                {
                    licenseId = value;
                    RaisePropertyChanged("LicenseId");
                }
            }
        }
        public bool AcceptLicense
        {
            get { return acceptLicense; }

            set
            {
                if (acceptLicense != value)
                {
                    acceptLicense = value;
                    RaisePropertyChanged("AcceptLicense");
                }
            }
        }
        public bool MissingLicense
        {
            get { return missingLicense; }

            set
            {
                if (missingLicense != value)
                {
                    missingLicense = value;
                    RaisePropertyChanged("MissingLicense");
                }
            }
        }
        public string KeyStatus
        {
            get { return keyStatus; }

            set
            {
                if (keyStatus != value)
                {
                    keyStatus = value;
                    RaisePropertyChanged("KeyStatus");
                }
            }
        }
        public bool KeyError
        {
            get { return keyError; }

            set
            {
                if (keyError != value)
                {
                    keyError = value;
                    RaisePropertyChanged("KeyError");
                }
            }
        }
        public string DmtLicenseType
        {
            get { return dmtLicenseType; }

            set
            {
                if (dmtLicenseType != value)
                {
                    dmtLicenseType = value;
                    RaisePropertyChanged("DmtLicenseType");
                }
            }
        }
        public string VsLicenseType
        {
            get { return vsLicenseType; }

            set
            {
                if (vsLicenseType != value)
                {
                    vsLicenseType = value;
                    RaisePropertyChanged("VsLicenseType");
                }
            }
        }
        public string VpLicenseType
        {
            get { return vpLicenseType; }

            set
            {
                if (vpLicenseType != value)
                {
                    vpLicenseType = value;
                    RaisePropertyChanged("VpLicenseType");
                }
            }
        }
        public DateTime? DmtExpirationDate
        {
            get { return dmtExpirationDate; }

            set
            {
                if (dmtExpirationDate != value)
                {
                    dmtExpirationDate = value;
                    RaisePropertyChanged("DmtExpirationDate");
                }
            }
        }
        public DateTime? VsExpirationDate
        {
            get { return vsExpirationDate; }

            set
            {
                if (vsExpirationDate != value)
                {
                    vsExpirationDate = value;
                    RaisePropertyChanged("VsExpirationDate");
                }
            }
        }
        public DateTime? VpExpirationDate
        {
            get { return vpExpirationDate; }

            set
            {
                if (vpExpirationDate != value)
                {
                    vpExpirationDate = value;
                    RaisePropertyChanged("VpExpirationDate");
                }
            }
        }
        public bool HasDmt
        {
            get { return hasDmt; }

            set
            {
                if (hasDmt != value)
                {
                    hasDmt = value;
                    RaisePropertyChanged("HasDmt");
                }
            }
        }
        public bool HasVs
        {
            get { return hasVs; }

            set
            {
                if (hasVs != value)
                {
                    hasVs = value;
                    RaisePropertyChanged("HasVs");
                }
            }
        }
        public bool HasVp
        {
            get { return hasVp; }

            set
            {
                if (hasVp != value)
                {
                    hasVp = value;
                    RaisePropertyChanged("HasVp");
                }
            }
        }
        /// <summary>
        /// Takes the version from the installed program. If none is found, the assembly build
        /// number without its last part is used instead.
        /// </summary>
        public SplashScreenViewModel()
        {
            Version = Utilities.ProgramVersion(out allUsers);
            Build = Utilities.AssemblyVersion();
            if (string.IsNullOrEmpty(Version))
            {
                string[] build = Build.Split('.');
                build = build.Take(build.Length - 1).ToArray();
                Version = String.Join(".", build);
            }
        }

        /// <summary>
        /// Created lazily on first read and then cached, so the view always binds to the same
        /// command instance.
        /// </summary>
        RelayCommand splashScreenLoadedCommand;
        public RelayCommand SplashScreenLoadedCommand
        {
            get
            {
                return splashScreenLoadedCommand
                    ?? (splashScreenLoadedCommand = new RelayCommand(
                    () =>
                    {
                        SplashScreenCheckLic();
                    }));
            }
        }
        /// <summary>
        /// Copied from AutomaticSetLicense's argument. CheckSoftwareLicense reads it to decide
        /// whether to open the licenses manager when no module is valid.
        /// </summary>
        bool ViewLicManager = false;
        private void SplashScreenCheckLic()
        {
            
            SplashScreenLoaded();
        }
        /// <summary>
        /// Resets the displayed license data and then chooses a license path. Automatic mode scans
        /// every key. A stored consumer id containing "USB" goes straight to the USB license. Any
        /// other id tries the software key first and falls back to ManualSetLicense when that check
        /// returns false. The flag parameter is not read here.
        /// </summary>
        public void SplashScreenLoaded(bool flag = false)
        {
            try
            {
                
                // UpdateApplication is async void, so it returns at its first await. The license
                // check below then runs while the installer download is still in progress.
                if (IsInternetAvailable())
                {
                    UpdateApplication();
                }
                MainViewModel.log.Info($"------ LICENSE --------");
                KeyStatus = Properties.Testi.LicenseCheck;
                LicenseId = null;
                LicensedTo = null;
                Company = null;
                Location = null;
                DmtExpirationDate = null;
                VsExpirationDate = null;
                VpExpirationDate = null;
                HasVs = false;
                HasVp = false;
                HasDmt = false;
                // An unset consumer id becomes "", which does not contain "USB" and so leads to
                // the software key check.
                string selectedLic = (Options.getIdConsumer() != null) ? Options.getIdConsumer() : "";
                if (MainViewModel.AutomaticLicense)
                {
                    
                    AutomaticSetLicense();
                }
                else
                {
                    if (selectedLic.Contains("USB"))
                    {
                        ManualSetLicense();
                    }
                    else
                    {
                        // The argument false suppresses the not-found dialog inside
                        // CheckSoftwareLicense, because ManualSetLicense shows its own message
                        // when this check fails.
                        if (!CheckSoftwareLicense(false))
                        {
                            ManualSetLicense();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After any exception in the sequence above, all three module flags end up true,
                // so CloseSplash accepts the dialog.
                ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = true;
                MainViewModel.log.Info(" Splash Screen Loaded Exception", ex);
            }
        }
        /// <summary>
        /// The Win32 WinINet call that IsInternetAvailable uses. Its first argument receives
        /// connection flags, and the second must be zero.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int description, int reservedValue);
        /// <summary>
        /// Accepts the USB license only if its LicenseCode equals the stored consumer id. On a
        /// match it fills every displayed field from the license and sets the module flags from its
        /// expiration date. Without a match, and outside automatic mode, it reports the license as
        /// missing and marks the application for closing.
        /// </summary>
        internal void ManualSetLicense()
        {
            LicInfo selectedLic = Sdmt.Classes.UsbLicense.GetLicense();
            string idConsumer = (Options.getIdConsumer() != null) ? Options.getIdConsumer() : "";
            if (selectedLic.HasUsbLicense && selectedLic.UsbLicense.LicenseCode == idConsumer)
            {
                LicenseId = selectedLic.UsbLicense.LicenseCode;
                LicensedTo = selectedLic.UsbLicense.UserData.SurName + " " + selectedLic.UsbLicense.UserData.Name;
                Company = selectedLic.UsbLicense.UserData.Affiliation;
                Location = selectedLic.UsbLicense.UserData.Location;
                DmtExpirationDate = selectedLic.UsbLicense.ExpirationDate;
                VsExpirationDate = selectedLic.UsbLicense.ExpirationDate;
                VpExpirationDate = selectedLic.UsbLicense.ExpirationDate;
                HasVs = true;
                HasVp = true;
                HasDmt = true;
                VpLicenseType = VsLicenseType = DmtLicenseType = "USB License";
                // The span is measured against midnight today. An expiration date equal to today
                // gives 0 days and still counts as valid, while yesterday gives -1.
                TimeSpan duration = selectedLic.UsbLicense.ExpirationDate - DateTime.Today;
                if (duration.Days >= 0)
                {
                    ReportDataSource.CloseApplication = false;
                    ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = true;
                }
                else
                {
                    // In automatic mode an expired USB license changes no ReportDataSource flag
                    // here, so the flags keep whatever an earlier step set.
                    if (!MainViewModel.AutomaticLicense)
                    {
                        string msg = Properties.Testi.LicenseNotValid;
                        string title = "License Issue";
                        CustomMessageBox.ShowOK(msg, title, MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                        ReportDataSource.CloseApplication = true;
                        ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
                    }
                }
            }
            else
            {
                if (!MainViewModel.AutomaticLicense)
                {
                    // StopUsbEvent stays raised for as long as the modal box is open and is
                    // cleared once it returns.
                    MainViewModel.StopUsbEvent = true;
                    string msg = Properties.Testi.LicenseNotFound;
                    string title = "License Issue";
                    // No box is shown while the licenses manager is open, but the flags below are
                    // still cleared and the close is still requested.
                    if(!MainViewModel.LicensesManagerOpen)
                        CustomMessageBox.ShowOK(msg, title, MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                    MainViewModel.StopUsbEvent = false;

                    ReportDataSource.CloseApplication = true;
                    ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
                }
            }
        }
        /// <summary>
        /// Collects one LicensesData entry per Hasp key, plus one for a USB license if present, and
        /// keeps the entry with the latest ExpirationDate. It stores that entry's Id as the
        /// consumer id, then either fills the view from the USB license or delegates to
        /// CheckSoftwareLicense. Any exception, including a failed date parse, is caught and
        /// logged.
        /// </summary>
        public void AutomaticSetLicense(bool viewLicManager = false)
        {
            try
            {
                ViewLicManager = viewLicManager;

                List<LicensesData> allLicenseCodes = new List<LicensesData>();
                LicInfo usbLic  = new LicInfo();
                using (var license = new Hasp())
                {
                    // A login with the vendor code shows whether the runtime can be reached.
                    // FeatureExpired and a status named VMDetected are still accepted, so the key
                    // listing below is read even when a feature has expired or a virtual machine
                    // is detected.
                    HaspStatus status = license.Login(VendorCode.Code);
                    string test = status.ToString();

                    // The VMDetected case is matched by the enum's string name rather than by its
                    // value.
                    if (status == HaspStatus.StatusOk ||
                        status == HaspStatus.FeatureExpired ||
                        test == "VMDetected")
                    {
                        string info = null;
                        // Query HASP Runtime environment
                        Hasp.GetInfo(@"<?xml version=""1.0"" encoding=""UTF-8"" ?> <haspscope/> ",
                                @"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspformat root=""hasp_info"">
<hasp>
 <attribute name=""id"" />
 <attribute name=""type"" />
 <attribute name=""production_date"" />
 <feature>
  <attribute name=""id"" />
  <attribute name=""usable"" />
  <attribute name=""license"" />
</feature>
</hasp></haspformat>", VendorCode.Code, ref info);
                        // A fresh LicInfo, used only by the trial fallback below, which reads its
                        // Hasp production date.
                        usbLic = new LicInfo();
                        IEnumerable<XElement> licenseKeys = XElement.Parse(info).Elements("hasp");

                        foreach (XElement licenseKey in licenseKeys)
                        {
                            // One entry is created per key. If several recognized features are on
                            // the same key, each later feature overwrites the dates and status of
                            // the earlier one, so the last feature decides.
                            LicensesData licensesData = new LicensesData();
                            string licenseId = licenseKey.Attribute("id").Value;
                            string production_date = licenseKey.Attribute("production_date").Value;
                            licensesData.Id = licenseId;
                            IEnumerable<XElement> features = from el in licenseKey.Elements("feature") select el;
                            DateTime localTemp = DateTime.Now;

                            Log.Wl($"features\r\n{features}");
                            foreach (var v in features)
                            {
                                int featureId = (int)v.Attribute("id");
                                // Features whose id is not a member of Modules are ignored. A key
                                // with no recognized feature is added with only its Id set.
                                if (Enum.IsDefined(typeof(Modules), featureId))
                                {
                                    var licType = v.Attribute("license_type").Value;

                                    licensesData.Type = "Software";
                                    var dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                    if (licType == "expiration")
                                    {
                                        // exp_date holds Unix seconds and is turned into a
                                        // DateTime by adding them to the Unix epoch. For example,
                                        // 86400 gives one day after the epoch. A missing or
                                        // non-numeric attribute throws, and the outer catch
                                        // handles it.
                                        int timestamp = int.Parse((string)v.Attribute("exp_date"), CultureInfo.CurrentCulture);
                                        var dateTimeExp = new DateTime(1970, 1, 1).AddSeconds(timestamp);

                                        licensesData.ExpirationDate = dateTimeExp.ToString(dateFormat, CultureInfo.CurrentCulture);
                                        // The start date comes from the key's production date,
                                        // which is also held in Unix seconds.
                                        licensesData.StartDate = (new DateTime(1970, 1, 1)).AddSeconds((int)licenseKey.Attribute("production_date")).ToString(dateFormat, CultureInfo.CurrentCulture);

                                        // TimeSpan.Days truncates toward zero. An expiry 12 hours
                                        // in the past gives 0 days and is still marked Valid, and
                                        // only a full day past gives a negative value.
                                        var days = dateTimeExp - localTemp;
                                        if (days.Days < 0)
                                        {
                                            licensesData.Status = "Expired";
                                        }
                                        else
                                        {
                                            licensesData.Status = "Valid";
                                        }
                                    }
                                    else if (licType == "trial")
                                    {
                                        // total_time is the trial length in seconds. For example,
                                        // 2592000 seconds gives an expiry 30 days after the trial
                                        // start.
                                        int totaltime = int.Parse((string)v.Attribute("total_time"), CultureInfo.CurrentCulture);
                                        int timestartTrial;
                                        DateTime? timestart = null;
                                        // The trial start is taken from the first source that is
                                        // available: the feature's time_start, then the production
                                        // date held in usbLic, then the key's production_date
                                        // attribute. If none parses, the entry keeps no dates and
                                        // no status.
                                        if (int.TryParse((string)v.Attribute("time_start"), NumberStyles.Integer, CultureInfo.CurrentCulture, out timestartTrial))
                                        {
                                            timestart = new DateTime(1970, 1, 1).AddSeconds(timestartTrial);
                                            licensesData.StartDate = new DateTime(1970, 1, 1).AddSeconds(timestartTrial).ToString(dateFormat, CultureInfo.CurrentCulture);
                                        }
                                        else if (usbLic.Hasp.ProductionDate.HasValue)
                                        {
                                            timestart = usbLic.Hasp.ProductionDate.Value;
                                            licensesData.StartDate = usbLic.Hasp.ProductionDate.Value.ToString(dateFormat, CultureInfo.CurrentCulture);
                                        }
                                        else if (int.TryParse(production_date, NumberStyles.Integer, CultureInfo.CurrentCulture, out timestartTrial))
                                        {
                                            timestart = new DateTime(1970, 1, 1).AddSeconds(timestartTrial);
                                            licensesData.StartDate = new DateTime(1970, 1, 1).AddSeconds(timestartTrial).ToString(dateFormat, CultureInfo.CurrentCulture);
                                        }
                                        if (timestart.HasValue)
                                        {
                                            // This date is formatted with the short pattern under
                                            // InvariantCulture, while the other dates here use
                                            // CurrentCulture. The comparison loop parses both with
                                            // the current culture.
                                            licensesData.ExpirationDate = timestart.Value.AddSeconds(totaltime).ToString(dateFormat, CultureInfo.InvariantCulture);

                                            var duration = timestart.Value.AddSeconds(totaltime) - localTemp;
                                            if (duration.Days < 0)
                                            {
                                                licensesData.Status = "Expired";
                                            }
                                            else
                                            {
                                                licensesData.Status = "Valid";
                                            }

                                        }
                                    }
                                }
                            }
                            allLicenseCodes.Add(licensesData);
                        }
                    }

                    //check if present usb lincese
                    usbLic = Sdmt.Classes.UsbLicense.GetLicense();
                    // A USB license is added as an extra candidate, with Type "USB" and its
                    // LicenseCode as Id.
                    if (usbLic.HasUsbLicense)
                    {
                        var exp = usbLic.UsbLicense;
                        LicensesData licData = new LicensesData();
                        licData.Id = usbLic.UsbLicense.LicenseCode;
                        licData.Type = "USB";

                        licData.ExpirationDate = exp.ExpirationDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
                        licData.StartDate = exp.RegistrationDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
                        // Days is the negated span from the registration date to the expiration
                        // date. It is compared with zero to set Status, and today's date plays no
                        // part here.
                        var days = (-(exp.ExpirationDate - exp.RegistrationDate)).Days;

                        if (days >= 0)
                        {
                            licData.Status = "Valid";
                        }
                        else
                        {
                            licData.Status = "Expired";
                        }
                        allLicenseCodes.Add(licData);
                    }

                    // check le date di scadenza 
                    if (allLicenseCodes.Count > 0)
                    {
                        // Linear scan for the latest expiry. Only a strictly later date replaces
                        // the current pick. For example, expirations of 30, 90 and 90 days keep
                        // the second entry, because the first of equal dates wins.
                        var totalLenes = allLicenseCodes.Count;
                        LicensesData maxDate = allLicenseCodes[0];

                        for (int i = 1; i < totalLenes; i++)
                        {
                            if (DateTime.Parse(maxDate.ExpirationDate) < DateTime.Parse(allLicenseCodes[i].ExpirationDate))
                            {
                                maxDate = allLicenseCodes[i];
                            }
                        }
                        // The winning Id is saved as the consumer id, so later ManualSetLicense or
                        // SplashScreenLoaded runs find this license again.
                        Options.setIdConsumer(maxDate.Id);
                        // An Id containing "USB" selects the USB branch. Every other Id is treated
                        // as a software key and is checked again through Ldk in
                        // CheckSoftwareLicense.
                        if (maxDate.Id.Contains("USB"))
                        {
                            LicInfo selectedLic = Sdmt.Classes.UsbLicense.GetLicense();
                            if (selectedLic.HasUsbLicense)
                            {
                                LicenseId = selectedLic.UsbLicense.LicenseCode;
                                LicensedTo = selectedLic.UsbLicense.UserData.SurName + " " + selectedLic.UsbLicense.UserData.Name;
                                Company = selectedLic.UsbLicense.UserData.Affiliation;
                                Location = selectedLic.UsbLicense.UserData.Location;
                                DmtExpirationDate = selectedLic.UsbLicense.ExpirationDate;
                                VsExpirationDate = selectedLic.UsbLicense.ExpirationDate;
                                VpExpirationDate = selectedLic.UsbLicense.ExpirationDate;
                                HasVs = true;
                                HasVp = true;
                                HasDmt = true;
                                VpLicenseType = VsLicenseType = DmtLicenseType = "USB License";
                                TimeSpan duration = selectedLic.UsbLicense.ExpirationDate - DateTime.Today;
                                // Same rule as in ManualSetLicense: an expiration date of today
                                // still passes.
                                if (duration.Days >= 0)
                                {
                                    ReportDataSource.CloseApplication = false;
                                    ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = true;
                                }
                                else
                                {
                                    ReportDataSource.CloseApplication = true;
                                    ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
                                    // When ViewLicManager is false, an expired USB license returns
                                    // without any message. The flags above already request the
                                    // close.
                                    if (ViewLicManager)
                                    {
                                        if (!viewLicManager)
                                        {
                                            CustomMessageBox.ShowOK(Properties.Testi.LicenseNotFound, "License Issue", MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                                        }
                                        else
                                        {
                                            CustomMessageBox.ShowOK(Properties.Testi.LicenseNotFound, "License Issue", MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                                            LicensesManager licManager = new LicensesManager();
                                            licManager.ShowDialog();
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                    
                                }

                            }
                        }
                        else
                        {
                            // The result is discarded. CheckSoftwareLicense sets the
                            // ReportDataSource flags itself, and with false it shows no not-found
                            // dialog unless ViewLicManager is set.
                            CheckSoftwareLicense(false);
                        }
                    }
                    else
                    {
                        // Reached when no key and no USB license produced a candidate. Both
                        // branches show the not-found message, and only when the caller asked for
                        // it is the licenses manager also opened as a modal dialog.
                        if (!viewLicManager)
                        {
                            CustomMessageBox.ShowOK(Properties.Testi.LicenseNotFound, "License Issue", MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                        }
                        else
                        {
                            CustomMessageBox.ShowOK(Properties.Testi.LicenseNotFound, "License Issue", MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                            LicensesManager licManager = new LicensesManager();
                            licManager.ShowDialog();
                        }
                    }
                }
                
            }
            catch (Exception Ex)
            {
                MainViewModel.log.Info("AutomaticSetLicense Exception", Ex);
            }

        }

        /// <summary>
        /// Reads the software key through Ldk.GetInfo and looks up the three modules by feature id.
        /// It sets per-module flags from each feature's Usable value and records expiry days. The
        /// license is then treated as valid if any module has a non-negative day count. It returns
        /// true only in that valid case. flag controls whether a not-found dialog is shown and the
        /// Button message is sent.
        /// </summary>
        public bool CheckSoftwareLicense(bool flag)
        {
            bool retValue = false;
            try
            {
                LicInfo usbLic = Ldk.GetInfo();
                var result = JsonConvert.SerializeObject(usbLic);
                MainViewModel.log.Info($" haspInfo ${result}");

                // All flags start false, so a module whose feature is absent stays disabled even
                // if an earlier run enabled it.
                ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
                // A null result or an empty feature list leads to the not-found branch, and the
                // displayed owner data stays cleared.
                if (usbLic != null && usbLic.Features.Count > 0)
                {
                    KeyStatus = Properties.Testi.LicenseFound;
                    if (usbLic != null)
                    {
                        // Null owner fields become empty strings, so the bindings show blanks
                        // rather than stale values.
                        LicenseId = usbLic.Hasp.LicenseId ?? "";
                        LicensedTo = usbLic.Hasp.Customer ?? "";
                        Company = usbLic.Hasp.Company ?? "";
                        Location = usbLic.Hasp.Location ?? "";
                    }


                    List<DateTime> maxDate = new List<DateTime>();
                    DateTime localTemp = DateTime.Now;
                    TimeSpan duration;
                    int vpDays, vsDays, dmtDays;
                    // Holds the remaining days for DMT, S-Wave and P-Wave in that order. The value
                    // -1 marks a module that is missing or has no expiry date, so it cannot by
                    // itself make the license count as valid.
                    int[] days = new int[3] { 0, 0, 0 };
                    string noLicense = "Software";
                    LicFeatureInfo license = usbLic.Features.FirstOrDefault(x => x.Id == (int)Modules.DMT);
                    if (license != null)
                    {
                        ReportDataSource.DmtLicense = license.Usable == true;
                        MainViewModel.log.Info($"DMT License ");
                        HasDmt = true;
                        DmtLicenseType = license.LicenceType;
                        if (license.ExpDate.HasValue)
                        {
                            MainViewModel.log.Info(" DMT ExpDate " + license.ExpDate.Value);
                            DmtExpirationDate = license.ExpDate;
                            // Days are counted from the current time, and TimeSpan.Days truncates
                            // toward zero. An expiry later today gives 0, which passes.
                            duration = DmtExpirationDate.Value - localTemp;
                            dmtDays = duration.Days;
                            days[0] = duration.Days;
                            maxDate.Add(DmtExpirationDate.Value);
                        }
                        else
                            days[0] = -1;
                    }
                    else
                        days[0] = -1;

                    license = usbLic.Features.FirstOrDefault(x => x.Id == (int)Modules.S_Wave);
                    if (license != null)
                    {
                        ReportDataSource.VsLicense = license.Usable == true;
                        HasVs = true;
                        VsLicenseType = license.LicenceType;
                        if (license.ExpDate.HasValue)
                        {
                            MainViewModel.log.Info($" SWave ExpDate " + license.ExpDate.Value);
                            VsExpirationDate = license.ExpDate;
                            duration = VsExpirationDate.Value - localTemp;
                            vsDays = duration.Days;
                            days[1] = vsDays;
                            maxDate.Add(VsExpirationDate.Value);
                        }
                        else
                            days[1] = -1;
                    }
                    else
                        days[1] = -1;
                    license = usbLic.Features.FirstOrDefault(x => x.Id == (int)Modules.P_Wave);
                    if (license != null)
                    {
                        ReportDataSource.VpLicense = license.Usable == true;
                        HasVp = true;
                        VpLicenseType = license.LicenceType;
                        if (license.ExpDate.HasValue)
                        {
                            MainViewModel.log.Info($" PWave ExpDate " + license.ExpDate.Value);
                            VpExpirationDate = license.ExpDate;
                            duration = (TimeSpan)(VpExpirationDate - localTemp);
                            vpDays = duration.Days;
                            days[2] = vpDays;
                            maxDate.Add(VpExpirationDate.Value);
                        }
                        else
                            days[2] = -1;
                    }
                    else
                        days[2] = -1;

                    // The best module decides for all of them. For example, days of {-1, 45, -3}
                    // give 45, so the whole license counts as valid even though DMT and P-Wave are
                    // not.
                    int maxValue = days.Max();

                    // All three counts are replaced by the maximum. The test below therefore
                    // reduces to maxValue < 0, meaning no module has a current expiry date.
                    vpDays = vsDays = dmtDays = maxValue;
                    if (maxDate.Count > 0)
                    {
                        // Every module displays the latest expiry date found. When no module had a
                        // date, the per-module dates set above remain unchanged.
                        VpExpirationDate = VsExpirationDate = DmtExpirationDate = maxDate.Max();
                    }
                    HasVp = HasVs = HasDmt = true;
                    if ((maxValue < 0) && (vpDays < 0) && (vsDays < 0))
                    {
                        // The type shown is set to the same fixed string in both outcomes,
                        // replacing the per-module LicenceType values assigned above.
                        VpLicenseType = VsLicenseType = DmtLicenseType = noLicense;
                        ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
                        ReportDataSource.CloseApplication = true;
                        retValue = false;

                        if (ViewLicManager)
                        {
                            // The OK/Cancel result is not read, so the licenses manager opens
                            // whichever button the user picks.
                            CustomMessageBox.ShowOKCancel(Properties.Testi.LicenseNotFound, "License Issue", "License Manager", "Close Application", MessageBoxImage.Warning);
                            LicensesManager licManager = new LicensesManager();
                            licManager.ShowDialog();
                        }
                        else
                        {
                            if (flag)
                            {
                                string msg = Properties.Testi.LicenseNotFound;
                                string title = "License Issue";
                                MainViewModel.DialogBox(msg, title, MessageBoxImage.Warning);
                                // Sends a message with Type "Button" and Enabled false through the
                                // default messenger, for receivers outside this class.
                                Messenger.Default.Send(new Messages { Type = "Button", Enabled = false });
                                MainViewModel.log.Info($"Shutdown for expired license");
                                MainViewModel.log.Info("-----------------------");
                            }
                        }

                    }
                    else
                    {
                        // Every module is enabled here, replacing the per-feature Usable flags set
                        // above.
                        ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = true;
                        ReportDataSource.CloseApplication = false;
                        VpLicenseType = VsLicenseType = DmtLicenseType = noLicense;
                        MainViewModel.log.Info($"License Ok");
                        MainViewModel.log.Info("-----------------------");
                        retValue = true;
                    }
                    MissingLicense = false; //true if not found
                }
                else
                {
                    // When no features are found and flag is false, the method returns false
                    // silently and leaves CloseApplication unchanged.
                    if (flag)
                    {
                        string msg = Properties.Testi.LicenseNotFound;
                        string title = "License Issue";
                        MainViewModel.DialogBox(msg, title, MessageBoxImage.Warning);
                        Messenger.Default.Send(new Messages { Type = "Button", Enabled = false });
                        retValue = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method returns false. The ReportDataSource flags
                // keep whatever values were reached before the failure.
                Log.Wl("CheckSoftwareLicense Error", ex, true, true);
            }
            return retValue;
        }
        /// <summary>
        /// Returns whatever WinINet reports about the connection state. The connection flags are
        /// ignored.
        /// </summary>
        private bool IsInternetAvailable()
        {
            int desc;
            return InternetGetConnectedState(out desc, 0);
        }
        RelayCommand<Window> closeSplashCommand;
        public RelayCommand<Window> CloseSplashCommand
        {
            get
            {
                return closeSplashCommand
                    ?? (closeSplashCommand = new RelayCommand<Window>(
                                           (dialog) => CloseSplash(dialog)));
            }
        }
        /// <summary>
        /// The dialog closes as accepted only when AcceptLicense is set and at least one module
        /// flag is true. Otherwise it closes as not accepted.
        /// </summary>
        private void CloseSplash(Window dialog)
        {
            dialog.DialogResult = AcceptLicense && (ReportDataSource.DmtLicense || ReportDataSource.VsLicense || ReportDataSource.VpLicense);
        }

        /// <summary>
        /// Both commands hand straight to MainViewModel's static CreateC2V and InstallV2C methods.
        /// </summary>
        RelayCommand createC2VCommand;
        public RelayCommand CreateC2VCommand
        {
            get
            {
                return createC2VCommand
                    ?? (createC2VCommand = new RelayCommand(
                        MainViewModel.CreateC2V));
            }
        }
        RelayCommand installV2CCommand;
        public RelayCommand InstallV2CCommand
        {
            get
            {
                return installV2CCommand
                    ?? (installV2CCommand = new RelayCommand(
                        MainViewModel.InstallV2C));
            }
        }
        /// <summary>
        /// Compares the installer's version with the running Version. If the installer is newer, it
        /// asks the user, and on OK it starts msiexec on the installer and shuts the application
        /// down. Any exception is swallowed, so a failed check never blocks startup.
        /// </summary>
        private async void UpdateApplication()
        {
            try
            {
                string version = await GetNewVersion();
                // An empty or unparsable downloaded version makes CompareVersions return 0, so no
                // prompt appears.
                if (CompareVersions(version, Version) > 0)
                {
                    bool answer = await MainViewModel.DialogBox(string.Format(Properties.Testi.UpdateConfirm, Version, version), Properties.Testi.Update, Properties.Testi.OK, Properties.Testi.Cancel);
                    if (answer == true)
                    {
                        System.Diagnostics.Process.Start("msiexec.exe", String.Format(@"/i {0}", "https://www.downloads.example/software/SDMT%20Pro/SDMT%20Pro.msi"));
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a text report of the numeric SecurityProtocol values, formatted as hex, followed
        /// by the registry state of each listed protocol, and shows it in an information dialog.
        /// </summary>
        private void CheckProtocols()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Codici protocolli");
            sb.AppendLine(string.Format(@"===== TLS Protocol : {0:X} =====", (int)ServicePointManager.SecurityProtocol));
            sb.AppendLine(string.Format(@"===== TLS 1.2: {0:X}", SecurityProtocolType.Tls12));
            sb.AppendLine(string.Format(@"===== TLS 1.1: {0:X}", SecurityProtocolType.Tls11));
            sb.AppendLine(string.Format(@"===== TLS 1.0: {0:X}", SecurityProtocolType.Tls));
            sb.AppendLine(string.Format(@"===== SSL 3.0: {0:X}", SecurityProtocolType.Ssl3));
            sb.AppendLine(string.Format(@"===== Default: {0:X}", SecurityProtocolType.SystemDefault));
            sb.AppendLine("Stato protocolli");
            sb.AppendLine(ProtocolEnabled("SSL 2.0"));
            sb.AppendLine(ProtocolEnabled("SSL 3.0"));
            sb.AppendLine(ProtocolEnabled("TLS 1.0"));
            sb.AppendLine(ProtocolEnabled("TLS 1.1"));
            sb.AppendLine(ProtocolEnabled("TLS 1.2"));
            MainViewModel.DialogBox(sb.ToString(), "Protocolli SSP", MessageBoxImage.Information);
        }
        /// <summary>
        /// Reads the Enabled and DisabledByDefault values under the protocol's Client and Server
        /// keys in the SCHANNEL registry branch. It returns the lines joined with newlines and
        /// writes each one to the log.
        /// </summary>
        private string ProtocolEnabled(string protocolName)
        {
            string item;
            string protocol = "";

            object value = -1;
            try
            {
                const string HklmSchannelProtocols = @"HKEY_LOCAL_MACHINE" + @"\" + @"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols";
                string Hklm = HklmSchannelProtocols + @"\" + protocolName;

                // CLIENT items
                item = Hklm + @"\Client";
                // Registry.GetValue returns null when the key does not exist, and it returns the
                // default -1 when the key exists but the value does not. So -1 in the report means
                // the value is not set.
                value = Microsoft.Win32.Registry.GetValue(item, "Enabled", -1);
                if (value == null)
                {
                    MainViewModel.log.Info(string.Format(@"===== {0} : Client folder doesn't exist", protocolName));
                    protocol = string.Format(@"===== {0} : Client folder doesn't exist", protocolName);
                }
                else
                {
                    // The (int) cast throws if the stored value is not a DWORD. The catch then
                    // adds the exception message as the final line.
                    MainViewModel.log.Info(string.Format(@"===== {0} : Client\Enabled {1}", protocolName, (int)value));
                    protocol = string.Format(@"===== {0} : Client\Enabled {1}", protocolName, (int)value);
                    value = Microsoft.Win32.Registry.GetValue(item, "DisabledByDefault", -1);
                    if (value != null)
                    {
                        MainViewModel.log.Info(string.Format(@"===== {0} : Client\DisabledByDefault {1}", protocolName, (int)value));
                        protocol += Environment.NewLine + string.Format(@"===== {0} : Client\DisabledByDefault {1}", protocolName, (int)value);
                    }
                }
                // SERVER items
                item = Hklm + @"\Server";
                value = Microsoft.Win32.Registry.GetValue(item, "Enabled", -1);
                if (value == null)
                {
                    MainViewModel.log.Info(string.Format(@"===== {0} : Server folder doesn't exist", protocolName));
                    protocol += Environment.NewLine + string.Format(@"===== {0} : Server folder doesn't exist", protocolName);
                }
                else
                {
                    MainViewModel.log.Info(string.Format(@"===== {0} : Server\Enabled {1}", protocolName, (int)value));
                    protocol += Environment.NewLine + string.Format(@"===== {0} : Server\Enabled {1}", protocolName, (int)value);
                    value = Microsoft.Win32.Registry.GetValue(item, "DisabledByDefault", -1);
                    if (value != null)
                    {
                        MainViewModel.log.Info(string.Format(@"===== {0} : Server\DisabledByDefault {1}", protocolName, (int)value));
                        protocol += Environment.NewLine + string.Format(@"===== {0} : Server\DisabledByDefault {1}", protocolName, (int)value);
                    }
                }
            }
            catch (Exception ex)
            {
                MainViewModel.log.Error(string.Format(@"===== {0} : {1}", protocolName, ex.Message));
                protocol += Environment.NewLine + string.Format(@"===== {0} : {1}", protocolName, ex.Message);
            }
            return protocol;
        }
        /// <summary>
        /// Downloads the installer into the user's Personal folder and opens it as a Windows
        /// Installer database to read ProductVersion from the Property table. It then deletes the
        /// file. Any failure returns "".
        /// </summary>
        private async Task<string> GetNewVersion()
        {
            string newVersion = "";
            try
            {
                string localfile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SDMT Pro.msi");
                Uri uri = new Uri(@"https://www.downloads.example/software/SDMT%20Pro/SDMT%20Pro.msi");

                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(uri);

                    // FileMode.Create overwrites any file of the same name left by an earlier run.
                    using (FileStream fs = new FileStream(localfile, FileMode.Create))
                    {
                        await response.Content.CopyToAsync(fs);
                    }
                }
                using (Database tdb = new Database(localfile))
                {
                    Microsoft.Deployment.WindowsInstaller.View viewProd = tdb.OpenView($"SELECT `Value` FROM `Property` WHERE `Property`='ProductVersion'");
                    viewProd.Execute();
                    Record recProd = viewProd.Fetch();
                    // Windows Installer record fields are 1-based, so field 1 is the only selected
                    // column, Value.
                    newVersion = recProd.GetString(1);
                    viewProd.Close();
                    tdb.Close();
                }
                // Only reached on success. After a failure the downloaded file stays on disk until
                // the next run overwrites it.
                File.Delete(localfile);
            }
            catch (Exception)
            {
            }
            return newVersion;
        }
        /// <summary>
        /// Returns 1, -1 or 0 from the encoded numbers. It also returns 0 when either string is
        /// empty or encodes to 0, so an unknown version is never reported as newer.
        /// </summary>
        private int CompareVersions(string ver1, string ver2)
        {
            int result = 0;
            if (!string.IsNullOrEmpty(ver1) && !string.IsNullOrEmpty(ver2))
            {
                int num1 = EncodeVersion(ver1);
                int num2 = EncodeVersion(ver2);

                if (num1 > 0 && num2 > 0)
                {
                    if (num1 > num2) result = 1;
                    else if (num1 < num2) result = -1;
                }
            }
            return result;
        }
        /// <summary>
        /// Packs up to three dotted parts into one int. The first part is multiplied by 2^24 and
        /// the second by 2^16, and the third is added as is. Parts after the third are ignored. For
        /// example, "2.3.4" gives 2*16777216 + 3*65536 + 4 = 33751044. Parsing stops at the first
        /// non-numeric part, so "2.x.5" gives 33554432.
        /// </summary>
        private static int EncodeVersion(string str)
        {
            int result = 0;
            int num;

            string[] versionStrings = str.Split('.');
            if (versionStrings.Length > 0)
            {
                if (int.TryParse(versionStrings[0], out num))
                {
                    // A first part of 128 or more exceeds int range under the default unchecked
                    // arithmetic and wraps to a negative number. CompareVersions then treats that
                    // result as unknown.
                    result = (num * 256 * 256 * 256);

                    if (versionStrings.Length > 1)
                    {
                        if (int.TryParse(versionStrings[1], out num))
                        {
                            result += (num * 256 * 256);

                            if (versionStrings.Length > 2)
                            {
                                if (int.TryParse(versionStrings[2], out num))
                                    result += num;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
