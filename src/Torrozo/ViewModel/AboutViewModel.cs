/*
 * Fills the about dialog's bound properties with license details and sets the static license flags
 * in ReportDataSource. When the view loads, AboutViewLoaded picks one of three readers.
 * AutomaticSetLicense lists hardware-key and USB licenses and keeps the one with the latest
 * expiry. ManualSetLicense reads a USB license. CheckSoftwareLicense reads key features 5, 6 and
 * 7. Each reader writes the same properties and decides the VpLicense, VsLicense, DmtLicense and
 * CloseApplication flags. Runs are linked through the consumer id in Options: AutomaticSetLicense
 * saves the chosen license id, and a later load with AutomaticLicense off reads it back to choose
 * the USB path.
 */
using Aladdin.HASP;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Newtonsoft.Json;
using Sdmt;
using Sdmt.BusinessObjects;
using Sdmt.Classes;
using Sdmt.Properties;
using Sdmt.View;
using Sdmt.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Torrozo.ViewModel
{
    /// <summary>
    /// View model for the about window. Each property setter below calls RaisePropertyChanged from
    /// MyViewModelBase only when the new value differs, so assigning an equal value refreshes no
    /// binding.
    /// </summary>
    public class AboutViewModel : MyViewModelBase
    {

        /// <summary>
        /// Program version text for the dialog. It starts empty and the constructor fills it once.
        /// </summary>
        private string version = "";
        public string Version { get => version; set { if (version != value) { version = value; RaisePropertyChanged(); } } }

        /// <summary>
        /// Filled through the out parameter of Utilities.ProgramVersion in the constructor.
        /// </summary>
        bool allUsers = false;
        /// <summary>
        /// Copied from AutomaticSetLicense's argument and false until that method runs.
        /// CheckSoftwareLicense reads it to decide on a warning plus the LicensesManager dialog,
        /// and the USB expiry branch reads it to decide on a warning.
        /// </summary>
        private bool ViewLicManager;
        /// <summary>
        /// Reads the version once and wires the close command. License fields stay empty until
        /// AboutViewLoadedCommand runs.
        /// </summary>
        public AboutViewModel()
        {
            Version = Utilities.ProgramVersion(out allUsers);

            CloseAboutCommand = new RelayCommand<Window>(CloseAbout);
        }

        #region Properties
        /// <summary>
        /// Holder name. For a key license it is the customer field, and for a USB license it is the
        /// surname, a space and the name.
        /// </summary>
        private string licensedTo;
        public string LicensedTo
        {
            get { return licensedTo; }
            set
            {
                if (licensedTo != value)
                {
                    licensedTo = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Company and location come from the key's Hasp data or from the USB license's user data.
        /// AboutViewLoaded clears both before each read.
        /// </summary>
        private string company;
        public string Company
        {
            get { return company; }
            set
            {
                if (company != value)
                {
                    company = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string location;
        public string Location
        {
            get { return location; }
            set
            {
                if (location != value)
                {
                    location = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The key's license id for software licenses, or the USB license code; a null key id is
        /// shown as an empty string.
        /// </summary>
        private string licenseId;
        public string LicenseId
        {
            get { return licenseId; }
            set
            {
                if (licenseId != value)
                {
                    licenseId = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// License type text per module. After a key check or a USB read, all three hold one shared
        /// value, "Software" or "USB License", so a feature's own type read earlier in
        /// CheckSoftwareLicense does not survive.
        /// </summary>
        private string dmtLicenseType;
        public string DmtLicenseType
        {
            get { return dmtLicenseType; }
            set
            {
                if (dmtLicenseType != value)
                {
                    dmtLicenseType = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string vsLicenseType;
        public string VsLicenseType
        {
            get { return vsLicenseType; }
            set
            {
                if (vsLicenseType != value)
                {
                    vsLicenseType = value;
                    RaisePropertyChanged();
                }
            }
        }

        private string vpLicenseType;
        public string VpLicenseType
        {
            get { return vpLicenseType; }
            set
            {
                if (vpLicenseType != value)
                {
                    vpLicenseType = value;
                    RaisePropertyChanged();
                }
            }
        }
        private string updLicenseType;
        public string UpdLicenseType
        {
            get { return updLicenseType; }
            set
            {
                if (updLicenseType != value)
                {
                    updLicenseType = value;
                    RaisePropertyChanged();
                }
            }
        }


        /// <summary>
        /// Expiry dates per module, where null means no date is known. After CheckSoftwareLicense
        /// finds any date, all three show the same latest date.
        /// </summary>
        private DateTime? dmtExpirationDate;
        public DateTime? DmtExpirationDate
        {
            get { return dmtExpirationDate; }
            set
            {
                if (dmtExpirationDate != value)
                {
                    dmtExpirationDate = value;
                    RaisePropertyChanged();
                }
            }
        }

        private DateTime? vsExpirationDate;
        public DateTime? VsExpirationDate
        {
            get { return vsExpirationDate; }
            set
            {
                if (vsExpirationDate != value)
                {
                    vsExpirationDate = value;
                    RaisePropertyChanged();
                }
            }
        }

        private DateTime? vpExpirationDate;
        public DateTime? VpExpirationDate
        {
            get { return vpExpirationDate; }
            set
            {
                if (vpExpirationDate != value)
                {
                    vpExpirationDate = value;
                    RaisePropertyChanged();
                }
            }
        }
        private DateTime? updExpirationDate;
        public DateTime? UpdExpirationDate
        {
            get { return updExpirationDate; }
            set
            {
                if (updExpirationDate != value)
                {
                    updExpirationDate = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// These flags drive whether each module row is shown. AboutViewLoaded clears all three,
        /// and the readers set all three true once any license data is found.
        /// </summary>
        private bool hasDmt;
        public bool HasDmt
        {
            get { return hasDmt; }
            set
            {
                if (hasDmt != value)
                {
                    hasDmt = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool hasVs;
        public bool HasVs
        {
            get { return hasVs; }
            set
            {
                if (hasVs != value)
                {
                    hasVs = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool hasVp;
        public bool HasVp
        {
            get { return hasVp; }
            set
            {
                if (hasVp != value)
                {
                    hasVp = value;
                    RaisePropertyChanged();
                }
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Built on first read and reused, so every binding gets the same command instance.
        /// </summary>
        private RelayCommand aboutViewLoadedCommand;
        public RelayCommand AboutViewLoadedCommand
        {
            get
            {
                if (aboutViewLoadedCommand == null)
                {
                    aboutViewLoadedCommand = new RelayCommand(AboutViewLoaded);
                }
                return aboutViewLoadedCommand;
            }
        }

        /// <summary>
        /// Clears the company, location, dates and module flags, then picks a reader. With
        /// AutomaticLicense on, AutomaticSetLicense decides. Otherwise a stored consumer id
        /// containing "USB" goes straight to ManualSetLicense. Any other id tries the key first and
        /// falls back to the USB reader when CheckSoftwareLicense returns false. An exception is
        /// logged, and the dialog keeps whatever was filled before it.
        /// </summary>
        internal void AboutViewLoaded()
        {
            try
            {
                Company = null;
                Location = null;
                DmtExpirationDate = null;
                VsExpirationDate = null;
                VpExpirationDate = null;
                HasVs = false;
                HasVp = false;
                HasDmt = false;
                // A null stored id becomes an empty string, so Contains below cannot throw. An
                // empty id fails the USB test and leads to the key check.
                string idcons = Options.getIdConsumer() != null ? Options.getIdConsumer() : "";
                if (MainViewModel.AutomaticLicense)
                {
                    AutomaticSetLicense();
                }
                else if (idcons.Contains("USB"))
                {
                    ManualSetLicense();
                }
                else
                {
                    // Called with flag false, so a missing key license raises no dialog there.
                    // ManualSetLicense then runs and shows its own warning when no USB license
                    // exists and AutomaticLicense is off.
                    bool isLicRead = CheckSoftwareLicense();
                    if (!isLicRead)
                    {
                        ManualSetLicense();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Wl("AboutViewLoaded: ", ex, true, true);
            }
        }

        /// <summary>
        /// Returns true only when at least one of key features 5, 6 and 7 has a whole-day count of
        /// days left of zero or more. For each feature found, it records the Usable flag, the type
        /// and the expiry, and stores the days left in layers. A value of -1 stands for a missing
        /// feature or one without a date. An exception is logged and gives false. With flag true, a
        /// missing license also shows a dialog and broadcasts a message disabling buttons.
        /// </summary>
        private bool CheckSoftwareLicense(bool flag = false)
        {
            bool res = false;
            try
            {
                LicInfo haspInfo = Ldk.GetInfo();
                // The whole info object is serialized to JSON only to write it to the log.
                string ss = JsonConvert.SerializeObject(haspInfo);
                MainViewModel.log.Info(" haspInfo $" + ss);
                // All three module flags start false, so a key that reports nothing or no features
                // leaves them off.
                ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
                if (haspInfo != null && haspInfo.Features.Count > 0)
                {
                    if (haspInfo != null)
                    {
                        LicenseId = haspInfo.Hasp.LicenseId != null ? haspInfo.Hasp.LicenseId : "";
                        LicensedTo = haspInfo.Hasp.Customer != null ? haspInfo.Hasp.Customer : "";
                        Company = haspInfo.Hasp.Company != null ? haspInfo.Hasp.Company : "";
                        Location = haspInfo.Hasp.Location != null ? haspInfo.Hasp.Location : "";
                    }
                    // dts gathers the expiry dates found. layers holds the days left for features
                    // 5, 6 and 7 in that order. s and m keep copies and are overwritten with the
                    // maximum below.
                    List<DateTime> dts = new List<DateTime>();
                    // One time stamp serves all three differences, so the counts are taken against
                    // the same moment.
                    DateTime mdate = DateTime.Now;
                    TimeSpan ts;
                    var s = 0; var m = 0;
                    int[] layers = new int[3];

                    var lictype = "Software";
                    var feature = haspInfo.Features.FirstOrDefault(x => x.Id == 5);
                    if (feature != null)
                    {
                        // Usable is compared with true, so null or false leaves this module flag
                        // off. A later branch may still turn it on when any feature has days left.
                        ReportDataSource.DmtLicense = feature.Usable == true;
                        MainViewModel.log.Info("DMT License ");
                        HasDmt = true;
                        DmtLicenseType = feature.LicenceType;
                        if (feature.ExpDate != null)
                        {
                            MainViewModel.log.Info(" DMT ExpDate " + feature.ExpDate.Value.ToString());
                            DmtExpirationDate = feature.ExpDate;
                            // TimeSpan.Days truncates toward zero. An expiry 30 hours ahead gives
                            // 1, and one 12 hours ahead or 12 hours past gives 0. Only an expiry
                            // more than a full day past gives a negative count.
                            ts = (DateTime)DmtExpirationDate - mdate;
                            layers[0] = ts.Days;
                            dts.Add((DateTime)DmtExpirationDate);
                        }
                        else
                        {
                            // A feature with no expiry date gets -1, the same as a missing
                            // feature, so on its own it cannot pass the test below.
                            layers[0] = -1;
                        }
                    }
                    else
                    {
                        layers[0] = -1;
                    }
                    // sw
                    feature = haspInfo.Features.FirstOrDefault(x => x.Id == 6);
                    // Feature 6 repeats the same steps into the Vs properties, VsLicense and
                    // layers[1].
                    if (feature != null)
                    {
                        ReportDataSource.VsLicense = feature.Usable == true;
                        HasVs = true;
                        VsLicenseType = feature.LicenceType;
                        if (feature.ExpDate != null)
                        {
                            MainViewModel.log.Info(" SWave ExpDate " + feature.ExpDate.Value.ToString());
                            VsExpirationDate = feature.ExpDate;
                            ts = (DateTime)VsExpirationDate - mdate;
                            s = ts.Days;
                            layers[1] = s;
                            dts.Add((DateTime)VsExpirationDate);
                        }
                        else
                        {
                            layers[1] = -1;
                        }
                    }
                    else
                    {
                        layers[1] = -1;
                    }
                    //pw
                    feature = haspInfo.Features.FirstOrDefault(x => x.Id == 7);
                    // Feature 7 fills the Vp properties, VpLicense and layers[2] the same way.
                    if (feature != null)
                    {
                        ReportDataSource.VpLicense = feature.Usable == true;
                        HasVp = true;
                        VpLicenseType = feature.LicenceType;
                        if (feature.ExpDate != null)
                        {
                            MainViewModel.log.Info(" PWave ExpDate " + feature.ExpDate.Value.ToString());
                            VpExpirationDate = feature.ExpDate;
                            ts = (DateTime)VpExpirationDate - mdate;
                            m = ts.Days;
                            layers[2] = m;
                            dts.Add((DateTime)VpExpirationDate);
                        }
                        else
                        {
                            layers[2] = -1;
                        }
                    }
                    else
                    {
                        layers[2] = -1;
                    }

                    // The best of the three counts decides. For example, counts of 10, -1 and -3
                    // give 10, so the license passes although one feature is missing and one has
                    // expired. s and m take the same maximum, so the three tests below always
                    // agree.
                    int maxd = layers.Max();
                    m = s = maxd;
                    // Every displayed expiry becomes the latest date found. With no dates found,
                    // the properties keep what the feature blocks left.
                    if (dts.Count > 0)
                    {
                        VpExpirationDate = VsExpirationDate = DmtExpirationDate = dts.Max();
                    }
                    // All module rows are shown once the key reports any features, whatever each
                    // feature held.
                    HasVp = HasVs = HasDmt = true;
                    // No feature has days left. The application is marked to close, every module
                    // flag is cleared, and the result stays false.
                    if (maxd < 0 && m < 0 && s < 0)
                    {
                        ReportDataSource.CloseApplication = true;
                        VpLicenseType = VsLicenseType = DmtLicenseType = lictype;
                        ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = res = false;
                        // True only when AutomaticSetLicense ran with viewLicManager true. The
                        // user is then warned and LicensesManager opens modally, and this method
                        // continues only after that window closes.
                        if (ViewLicManager == true)
                        {
                            WPFCustomMessageBox.CustomMessageBox.ShowOK(Testi.LicenseNotFound, "License Issue", MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                            LicensesManager lm = new LicensesManager();
                            lm.ShowDialog();
                        }
                        else if (flag == true)
                        {
                            // With flag true instead, the warning goes through
                            // MainViewModel.DialogBox. A Messages object with Type "Button" and
                            // Enabled false is then sent through the default Messenger to any
                            // registered receivers.
                            string content = Testi.LicenseNotFound;
                            string caption = "License Issue";
                            MainViewModel.DialogBox(content, caption, MessageBoxImage.Exclamation);
                            Messenger.Default.Send<Messages>(new Messages { Type = "Button", Enabled = false });
                            MainViewModel.log.Info("Shutdown for expired license");
                            MainViewModel.log.Info("-----------------------");
                        }
                    }
                    else
                    {
                        // One feature with zero or more days left turns on all three module flags,
                        // not only its own, and clears the close request.
                        ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = true;
                        ReportDataSource.CloseApplication = false;
                        VpLicenseType = VsLicenseType = DmtLicenseType = lictype;
                        MainViewModel.log.Info("License Ok");
                        MainViewModel.log.Info("-----------------------");
                        res = true;
                    }
                }
                else if (flag == true)
                {
                    // Reached when the key returned nothing or no features. Without flag, nothing
                    // is shown and false is returned.
                    string content = Testi.LicenseNotFound;
                    string caption = "License Issue";
                    MainViewModel.DialogBox(content, caption, MessageBoxImage.Exclamation);
                    Messenger.Default.Send<Messages>(new Messages { Type = "Button", Enabled = false });
                    res = false;
                }
            }
            catch (Exception ex)
            {
                Log.Wl("CheckSoftwareLicense Error", ex, true, true);
            }

            // res is true only after the success branch; every other path, including the catch,
            // returns false.
            return res;
        }

        /// <summary>
        /// Shows the license from UsbLicense.GetLicense, with one expiry date for all three modules
        /// and the type "USB License". The license counts only when its expiry is at least one
        /// whole day after today. When AutomaticLicense is on, an expired or missing USB license
        /// leaves the ReportDataSource flags unchanged and shows no message.
        /// </summary>
        private void ManualSetLicense()
        {
            LicInfo haspInfo = UsbLicense.GetLicense();
            if (haspInfo.HasUsbLicense)
            {
                LicenseId = haspInfo.UsbLicense.LicenseCode;
                LicensedTo = haspInfo.UsbLicense.UserData.SurName + " " + haspInfo.UsbLicense.UserData.Name;
                Company = haspInfo.UsbLicense.UserData.Affiliation;
                Location = haspInfo.UsbLicense.UserData.Location;
                DmtExpirationDate = haspInfo.UsbLicense.ExpirationDate;
                VsExpirationDate = haspInfo.UsbLicense.ExpirationDate;
                VpExpirationDate = haspInfo.UsbLicense.ExpirationDate;
                HasVs = true;
                HasVp = true;
                HasDmt = true;
                VpLicenseType = VsLicenseType = DmtLicenseType = "USB License";
                // DateTime.Today carries no time part. An expiry at tomorrow's midnight gives 1
                // day and passes, while an expiry dated today gives 0 and is treated as expired.
                TimeSpan tspan = (haspInfo.UsbLicense.ExpirationDate - DateTime.Today);
                if (tspan.Days > 0)
                {
                    ReportDataSource.CloseApplication = false;
                    ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = true;
                }
                else if (MainViewModel.AutomaticLicense == false)
                {
                    ReportDataSource.CloseApplication = true;
                    ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
                }
                return;
            }

            else if (MainViewModel.AutomaticLicense == false)
            {
                // StopUsbEvent is held true only while the modal warning is open and is lowered as
                // soon as it closes. After that, the application is marked to close with every
                // module flag off.
                MainViewModel.StopUsbEvent = true;
                string content = Testi.LicenseNotFound;
                string caption = "License Issue";
                WPFCustomMessageBox.CustomMessageBox.ShowOK(content, caption, MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                MainViewModel.StopUsbEvent = false;
                ReportDataSource.CloseApplication = true;
                ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
            }
        }

        /// <summary>
        /// set license  when AutomaticLicense is true
        /// </summary>
        /// <param name="viewLicManager"> used for opening license manager</param>
        private void AutomaticSetLicense(bool viewLicManager = false)
        {
            // Builds one LicensesData per hasp element in the key's info XML, plus one for a USB
            // license if present. It keeps the entry with the latest expiration, stores its id as
            // the consumer id, and fills the properties through the USB branch or
            // CheckSoftwareLicense. Exceptions are logged at info level and end the method.
            try
            {
                ViewLicManager = viewLicManager;
                List<LicensesData> lcd = new List<LicensesData>();
                LicInfo softwareInfo = new LicInfo();
                using (Hasp hasp = new Hasp())
                {
                    // Key info is read only after an accepted login. The accepted statuses are
                    // StatusOk, FeatureExpired and a status whose name is "VMDetected", compared
                    // by its text.
                    HaspStatus status = hasp.Login(VendorCode.Code);
                    var istatus = status.ToString();

                    if (status == HaspStatus.StatusOk || status == HaspStatus.FeatureExpired || istatus == "VMDetected")
                    {

                        // The scope and format documents ask for each hasp's id, type and
                        // production date and for each feature's id, usable flag and license data.
                        // The XML reply comes back through xmlResponse, and its hasp elements are
                        // read below.
                        string xmlResponse = null;
                        Hasp.GetInfo("<?xml version=\"1.0\" encoding=\"UTF-8\" ?> <haspscope/> ", @"<?xml version=""1.0"" encoding=""UTF-8"" ?>
                                    <haspformat root=""hasp_info"">
                                        <hasp>
                                            <attribute name=""id"" />
                                            <attribute name=""type"" />
                                            <attribute name=""production_date"" />
                                            <feature>
                                                <attribute name=""id"" />
                                                <attribute name=""usable"" />
                                                <attribute name=""license"" />
                                            </feature>
                                        </hasp>
                                    </haspformat>", VendorCode.Code, ref xmlResponse);

                        // This fresh LicInfo is read only for Hasp.ProductionDate, the second
                        // start-date source in the trial branch.
                        softwareInfo = new LicInfo();
                        IEnumerable<XElement> hasps = XElement.Parse(xmlResponse).Elements("hasp");
                        // Each hasp element yields one entry, added after all its features are
                        // read.
                        foreach (var hasp0 in hasps)
                        {
                            LicensesData lsd = new LicensesData();
                            string id = hasp0.Attribute("id").Value;
                            string production_date = hasp0.Attribute("production_date").Value;
                            lsd.Id = id;

                            var features = hasp0.Elements("feature").Select(el => el);
                            // now is taken once per hasp and serves every status comparison for
                            // that hasp's features.
                            DateTime now = DateTime.Now;
                            Log.Wl(string.Format("features\r\n{0}", features), null);

                            foreach (var feature in features)
                            {

                                int feature_id = (int)feature.Attribute("id");

                                // Only feature ids defined in the Modules enum are read. When
                                // several match, each one overwrites the entry's dates and status,
                                // so the last one wins.
                                if (Enum.IsDefined(typeof(Modules), feature_id))
                                {
                                    string license_type = feature.Attribute("license_type").Value;
                                    lsd.Type = "Software";
                                    var pattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                                    if (license_type == "expiration")
                                    {
                                        // exp_date is in seconds since 1 January 1970, so 86400
                                        // gives 2 January 1970. The start date is built from the
                                        // hasp's production_date the same way. Both are stored as
                                        // text in the current culture's short date pattern.
                                        int exp_date = int.Parse((string)feature.Attribute("exp_date"), CultureInfo.CurrentCulture)
                                            ;
                                        DateTime dexp = new DateTime(1970, 1, 1);
                                        var newdate = dexp.AddSeconds(exp_date);
                                        lsd.ExpirationDate = newdate.ToString(pattern, CultureInfo.CurrentCulture);

                                        dexp = new DateTime(1970, 1, 1);
                                        lsd.StartDate = dexp.AddSeconds((int)hasp0.Attribute("production_date")).ToString(pattern, CultureInfo.CurrentCulture);
                                        // Whole days decide the status, so an expiry less than a
                                        // day past still counts as Valid.
                                        var tdif = newdate - now;
                                        if (tdif.Days < 0)
                                        {
                                            lsd.Status = "Expired";
                                        }
                                        else
                                        {
                                            lsd.Status = "Valid";
                                        }
                                    }
                                    else if (license_type == "trial")
                                    {
                                        int total_time = int.Parse((string)feature.Attribute("total_time"), CultureInfo.CurrentCulture);

                                        // The start comes from the feature's time_start, then from
                                        // softwareInfo's production date, then from the hasp's
                                        // production_date attribute. When none applies, the entry
                                        // gets no start, expiry or status from this feature.
                                        int time_start; DateTime? from = null;
                                        //  from license
                                        if (int.TryParse((string)feature.Attribute("time_start"), NumberStyles.Integer, CultureInfo.CurrentCulture, out time_start))
                                        {
                                            DateTime dexp = new DateTime(1970, 1, 1);
                                            from = dexp.AddSeconds(time_start);

                                            dexp = new DateTime(1970, 1, 1);
                                            lsd.StartDate = dexp.AddSeconds(time_start).ToString(pattern, CultureInfo.CurrentCulture);
                                        }
                                        //  from hasp info
                                        else if (softwareInfo.Hasp.ProductionDate.HasValue)
                                        {
                                            from = softwareInfo.Hasp.ProductionDate.Value;
                                            lsd.StartDate = softwareInfo.Hasp.ProductionDate.Value.ToString(pattern, CultureInfo.CurrentCulture);
                                        }
                                        else if (int.TryParse(production_date, NumberStyles.Integer, CultureInfo.CurrentCulture, out time_start))
                                        {
                                            DateTime dexp = new DateTime(1970, 1, 1);
                                            from = dexp.AddSeconds(time_start);

                                            dexp = new DateTime(1970, 1, 1);
                                            lsd.StartDate = dexp.AddSeconds(time_start).ToString(pattern, CultureInfo.CurrentCulture);
                                        }
                                        if (from.HasValue)
                                        {
                                            // The expiry is the start plus total_time seconds. For
                                            // example, a start of 1 January 1970 plus 2592000
                                            // seconds gives 31 January 1970.
                                            lsd.ExpirationDate = from.Value.AddSeconds(total_time).ToString(pattern, CultureInfo.InvariantCulture);

                                            var st = from.Value.AddSeconds(total_time) - now;
                                            if (st.Days < 0)
                                            {
                                                lsd.Status = "Expired";
                                            }
                                            else
                                            {
                                                lsd.Status = "Valid";
                                            }
                                        }
                                    }
                                }
                            }
                            lcd.Add(lsd);
                        }
                    }
                    // The USB license is read whether or not the key login was accepted.
                    LicInfo usbInfo = UsbLicense.GetLicense();
                    if (usbInfo.HasUsbLicense)
                    {
                        LicenseData ul = usbInfo.UsbLicense;
                        LicensesData lsd = new LicensesData();
                        lsd.Id = usbInfo.UsbLicense.LicenseCode;
                        lsd.Type = "USB";
                        lsd.ExpirationDate = ul.ExpirationDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
                        lsd.StartDate = ul.RegistrationDate.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
                        // Valid here means the expiry is at least one whole day after the
                        // registration date; today's date is not consulted.
                        if ((ul.ExpirationDate - ul.RegistrationDate).Days > 0)
                        {
                            lsd.Status = "Valid";
                        }
                        else
                        {
                            lsd.Status = "Expired";
                        }
                        lcd.Add(lsd);
                    }

                    // Picks the entry with the latest expiration by parsing the stored date
                    // strings with DateTime.Parse in the current culture. A later entry replaces
                    // lc0 only when it is strictly later, so on a tie the earlier one, with key
                    // entries ahead of USB, is kept.
                    if (lcd.Count > 0)
                    {
                        int lcount = lcd.Count;
                        LicensesData lc0 = lcd[0];
                        for (int i = 1; i < lcount; i++)
                        {
                            if (DateTime.Parse(lc0.ExpirationDate) < DateTime.Parse(lcd[i].ExpirationDate))
                            {
                                lc0 = lcd[i];
                            }
                        }

                        // Saved so that a later load with AutomaticLicense off takes the USB path
                        // when this id contains "USB".
                        Options.setIdConsumer(lc0.Id);
                        if (lc0.Id.Contains("USB"))
                        {
                            // The USB license is read again and shown as in ManualSetLicense. The
                            // difference is that an expired license here always clears the module
                            // flags and marks the application to close.
                            LicInfo haspInfo = UsbLicense.GetLicense();
                            if (haspInfo.HasUsbLicense)
                            {
                                LicenseId = haspInfo.UsbLicense.LicenseCode;
                                LicensedTo = haspInfo.UsbLicense.UserData.SurName + " " + haspInfo.UsbLicense.UserData.Name;
                                Company = haspInfo.UsbLicense.UserData.Affiliation;
                                Location = haspInfo.UsbLicense.UserData.Location;
                                DmtExpirationDate = haspInfo.UsbLicense.ExpirationDate;
                                VsExpirationDate = haspInfo.UsbLicense.ExpirationDate;
                                VpExpirationDate = haspInfo.UsbLicense.ExpirationDate;
                                HasVs = true;
                                HasVp = true;
                                HasDmt = true;
                                VpLicenseType = VsLicenseType = DmtLicenseType = "USB License";
                                TimeSpan tspan = (haspInfo.UsbLicense.ExpirationDate - DateTime.Today);
                                if (tspan.Days > 0)
                                {
                                    ReportDataSource.CloseApplication = false;
                                    ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = true;
                                }
                                else
                                {
                                    ReportDataSource.CloseApplication = true;
                                    ReportDataSource.VpLicense = ReportDataSource.VsLicense = ReportDataSource.DmtLicense = false;
                                    // With ViewLicManager false, the method ends here without a
                                    // message. With it true, only a warning is shown; no
                                    // LicensesManager opens on this path.
                                    if (ViewLicManager == true)
                                    {
                                        WPFCustomMessageBox.CustomMessageBox.ShowOK(Testi.LicenseNotFound, "License Issue", MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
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
                            // For a non-USB choice, the key features are read again through
                            // CheckSoftwareLicense with flag false. That method uses
                            // ViewLicManager to decide on opening LicensesManager when no feature
                            // has days left.
                            CheckSoftwareLicense();
                        }




                    }
                    else
                    {
                        // No key or USB entry was found, so the warning is shown while
                        // StopUsbEvent is held true. The ReportDataSource flags are left as they
                        // were.
                        MainViewModel.StopUsbEvent = true;
                        WPFCustomMessageBox.CustomMessageBox.ShowOK(Testi.LicenseNotFound, "License Issue", MessageBoxButton.OK.ToString(), MessageBoxImage.Warning);
                        MainViewModel.StopUsbEvent = false;
                    }

                }
            }
            catch (Exception ex)
            {
                MainViewModel.log.Info("AboutView AutomaticSetLicense Exception", ex);
            }
        }


        /// <summary>
        /// Reads features 5, 6 and 7 from Ldk.GetInfo into the properties, without counting days or
        /// touching ReportDataSource. license_type ends with the type of the last feature found.
        /// Afterwards, every module shows that type and the latest expiry date, and every module
        /// row is shown.
        /// </summary>
        internal void AboutViewLoadedOld()
        {
            LicInfo haspInfo = Ldk.GetInfo();
            if (haspInfo != null)
            {
                LicenseId = haspInfo.Hasp.LicenseId;
                LicensedTo = haspInfo.Hasp.Customer;
                Company = haspInfo.Hasp.Company;
                Location = haspInfo.Hasp.Location;
                List<DateTime> dts = new List<DateTime>();

                var feature = haspInfo.Features.FirstOrDefault(x => x.Id == 5);
                string license_type = "";
                if (feature != null)
                {
                    HasDmt = true;
                    DmtLicenseType = feature.LicenceType;
                    license_type = feature.LicenceType.ToString(CultureInfo.CurrentCulture);
                    if (feature.ExpDate != null)
                    {
                        DmtExpirationDate = feature.ExpDate;
                        dts.Add((DateTime)DmtExpirationDate);
                    }
                }
                // sw
                feature = haspInfo.Features.FirstOrDefault(x => x.Id == 6);
                if (feature != null)
                {
                    HasVs = true;
                    VsLicenseType = feature.LicenceType;

                    license_type = feature.LicenceType.ToString(CultureInfo.CurrentCulture);
                    if (feature.ExpDate != null)
                    {
                        VsExpirationDate = feature.ExpDate;
                        dts.Add((DateTime)VsExpirationDate);
                    }
                }
                //pw
                feature = haspInfo.Features.FirstOrDefault(x => x.Id == 7);
                if (feature != null)
                {
                    HasVp = true;
                    VpLicenseType = feature.LicenceType;

                    license_type = feature.LicenceType.ToString(CultureInfo.CurrentCulture);
                    if (feature.ExpDate != null)
                    {
                        VpExpirationDate = feature.ExpDate;
                        dts.Add((DateTime)VpExpirationDate);
                    }
                }

                // One latest date replaces all three per-feature dates, so every row shows the
                // same expiry.
                DateTime mdt= dts.Max();
                VpExpirationDate = mdt;
                VsExpirationDate = DmtExpirationDate = mdt;
                HasVp= HasVs = HasDmt= true;
                VpLicenseType = VsLicenseType = DmtLicenseType = license_type;
            }
        }

        #endregion

        #region ///////// Commands ///////////////
        /// <summary>
        /// Bound with the dialog window as its parameter and created once in the constructor.
        /// </summary>
        public RelayCommand<Window> CloseAboutCommand { get; private set; }
        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it and hands true back to
        /// the caller of ShowDialog.
        /// </summary>
        private void CloseAbout(Window dialog)
        {
            dialog.DialogResult = true;
        }
        /// <summary>
        /// Like AboutViewLoadedCommand, this is built on first read and reused afterwards.
        /// </summary>
        private RelayCommand updateLicenseCommand;

        public RelayCommand UpdateLicenseCommand
        {
            get
            {
                if (updateLicenseCommand == null)
                {
                    updateLicenseCommand = new RelayCommand(UpdateLicense);
                }
                return updateLicenseCommand;
            }
        }

        /// <summary>
        /// Opens LicensesManager modally and returns once it closes. This method does not reload
        /// the about fields afterwards; a new AboutViewLoaded run does that.
        /// </summary>
        public void UpdateLicense()
        {
            LicensesManager lm = new LicensesManager();
            lm.ShowDialog();
        }
        #endregion

    }
}
