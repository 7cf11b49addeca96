/*
 * Reads Sentinel HASP license keys through the Aladdin.HASP API and turns them into a LicInfo
 * summary for the application. GetInfo logs in with the vendor code, queries key and feature
 * attributes as XML with featureQuery, and passes the selected key element to CheckFeatures.
 * CheckFeatures builds one feature entry per recognised module, with dates derived from its
 * licence type, and calls GetLicenseData to read customer, company and location text from the
 * key's read-only memory. CreateC2V and InstallV2C expose fingerprint or update-info generation
 * and update installation. The instance methods log into a feature within the scope fixed at
 * construction.
 */
using Aladdin.HASP;
using System;
using Sdmt.ViewModel;
using System.Reflection;
using log4net;
using Microsoft.Win32;
using Sdmt.Classes;
using Newtonsoft.Json;
using System.Xml.Linq;
using System.Linq;
using Encoding = System.Text.Encoding;

namespace Sdmt
{
    public class Ldk
    {
        /// <summary>
        /// Scope that limits the search to the license manager running on this machine.
        /// </summary>
        public const string localScope = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> " +
                    "<haspscope> " +
                    "   <license_manager hostname =\"localhost\" /> " +
                    "</haspscope>";


        /// <summary>
        /// An empty haspscope element places no restriction on which keys are searched; GetInfo and
        /// CreateC2V use it.
        /// </summary>
        public const string defaultScope = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> " +
                    "<haspscope/> ";

        /// <summary>
        /// Composite format string: GetLicenseData replaces {0} with a key id so that its login
        /// reaches only that key.
        /// </summary>
        public const string licenseScope = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> " +
            "<haspscope> " +
            "  <hasp id=\"{0}\" /> " +
            "</haspscope>";

        /// <summary>
        /// Format templates for CreateC2V: host fingerprint data for a new license, or update
        /// information for existing keys.
        /// </summary>
        private const string hostFingerprint = "<haspformat format=\"host_fingerprint\"/>";
        private const string updateInfo = "<haspformat format=\"updateinfo\"/>";

        //queries
        public const string featureQuery = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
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
            "</haspformat>";

        /// <summary>
        /// Scope used by Login and LoginDefault; it is set only by the constructors.
        /// </summary>
        private string scope;

        public Ldk()
        {
            scope = defaultScope;
        }
        public Ldk(String scope)
        {
            this.scope = scope;
        }

        /// <summary>
        /// Overwrites the caller's license with a fresh GetInfo result, which may be null. Returns
        /// true only when that result exists and at least one feature has Usable equal to true.
        /// </summary>
        public static bool CheckLicense(ref LicInfo license)
        {
            license = GetInfo();
            if (license != null)
            {
                return license.Features.Any(x => x.Usable == true);
            }
            return false;
        }

        /// <summary>
        /// Returns null when any exception is thrown. It also returns null when login gives a
        /// status other than the three handled below, because licinfo is then never assigned.
        /// </summary>
        public static LicInfo GetInfo()
        {
            
            LicInfo licinfo = null;
            MainViewModel.log.Info("====> GetInfo() License <==== ");
            try
            {
                using (Hasp hasp = new Hasp())
                {
                    // This login only classifies the key state; the attribute data comes from the
                    // static Hasp.GetInfo call further down.
                    HaspStatus status = hasp.Login(VendorCode.Code);
                    var info = $"status ${status}";
                    MainViewModel.log.Info(info);
                    var result_status = status.ToString();
                    MainViewModel.log.Info("License status ---> " + result_status);
                    switch (status)
                    {
                        case HaspStatus.StatusOk:
                        case HaspStatus.FeatureExpired:
                        // Matched by the status name rather than by an enum member, so it applies
                        // whenever the status prints as VMDetected.
                        case HaspStatus vmStatus when vmStatus.ToString() == "VMDetected":
                            string xmlData = null;
                            // Consumer id stored by an earlier run, or empty when none is stored;
                            // it decides which keys the loop below accepts.
                            string idLocal = Options.getIdConsumer() != null ? Options.getIdConsumer() : "";
                            // The returned status is only logged and xmlData is parsed regardless.
                            // If xmlData stays null, Parse throws and the catch block returns
                            // null.
                            status = Hasp.GetInfo(defaultScope, featureQuery, VendorCode.Code, ref xmlData);
                            info = $"status ${status}";
                            MainViewModel.log.Info(info);
                            licinfo = new LicInfo();
                            // Each hasp element describes one key, with its id, type, production
                            // date and feature children.
                            var ss = XElement.Parse(xmlData).Elements("hasp");
                            int HaspList = ss.Count();
                            info = $"HaspLIst {ss}";
                            MainViewModel.log.Info(info);
                            int usbLicenseTrue = 1;
                            if (HaspList == 1 && usbLicenseTrue == 0)
                            {
                                MainViewModel.log.Info("Hasplist count --> 1");
                                var item = ss.First();
                                Options.setIdConsumer(item.Attribute("id").Value);
                                licinfo = CheckFeatures(item);

                            }
                            else
                            {
                                int licensesNullIds = 1;
                                foreach (var item in ss)
                                {
                                    var arg = item.Attribute("id").Value;
                                    info = $"Hasp id {arg}";
                                    MainViewModel.log.Info(info);
                                    if (arg != null)
                                    {
                                        // With a stored id, keys carrying any other id are
                                        // skipped, so only the matching key reaches CheckFeatures.
                                        if (!string.IsNullOrEmpty(idLocal))
                                        {
                                            if (idLocal != arg)
                                            {
                                                continue;
                                            }
                                        }
                                        else if (string.IsNullOrEmpty(idLocal))
                                        {
                                            // idLocal is not updated here. With no stored id, each
                                            // key is saved in turn, and the stored id ends up as
                                            // the last key's.
                                            info = $"Save  id {arg}";
                                            MainViewModel.log.Info(info);
                                            Options.setIdConsumer(arg);
                                        }
                                    }
                                    else
                                    {
                                        MainViewModel.log.Info($"ID license n. {licensesNullIds} is NULL!!!");
                                        licensesNullIds++;
                                    }

                                    // Each processed key replaces licinfo rather than merging into
                                    // it. With several accepted keys, the last one processed
                                    // determines the result.
                                    licinfo = CheckFeatures(item);
                                }
                            }

                            break;
                    }
                }

                return licinfo;
            }
            catch (Exception e)
            {
                MainViewModel.log.Info("Exception GetInfo() - ",e);
                return null;
            }
        }

        /// <summary>
        /// Builds a LicInfo for one key element. Only features whose id is defined in Modules are
        /// kept, each with usability and dates taken from its licence type. The key's attributes
        /// and memory text are read at the first kept feature, and read again when a later usable
        /// feature follows an unusable one.
        /// </summary>
        private static LicInfo CheckFeatures(XElement item)
        {
            LicInfo licinfo = new LicInfo();
            var featureList = item.Elements("feature").Select(el => el);
            // Usability of the feature that last triggered the key read: null before the first
            // kept feature, then true or false.
            bool? usable = null;
            var logJson = JsonConvert.SerializeObject(featureList);
            MainViewModel.log.Info(" LDK.CS Features --> " + logJson);
            foreach (var feature in featureList)
            {
                MainViewModel.log.Info(feature.ToString());
                // Explicit XAttribute conversion. A missing or non-integer id throws, and
                // GetInfo's catch block turns that into a null result.
                var val = (int)feature.Attribute("id");
                if (Enum.IsDefined(typeof(Modules), val))
                {
                    // Looks up an existing entry, so a repeated id within one key updates a single
                    // LicFeatureInfo instead of adding a duplicate.
                    var features = licinfo.Features.FirstOrDefault(x => x.Id == val);
                    bool isNew = false;
                    if (features == null)
                    {
                        features = new LicFeatureInfo () { Id = val };
                        isNew = true;
                    };

                    bool us = (bool)feature.Attribute("usable");
                    // Once any occurrence of an id is usable, the entry stays usable; a later
                    // unusable occurrence cannot clear it.
                    if (features.Usable != true)
                        features.Usable = us;
                    // When the attribute is absent, lic is null. No branch below then matches, and
                    // the date fields keep whatever they already held.
                    var lic = (string)feature.Attribute("license_type");
                    features.LicenceType = lic;
                    if (lic == "perpetual")
                    {

                        features.LicenceType = lic;
                        features.ExpDate = null;
                        features.TimeStart = null;
                        features.TotalTime = null;
                    }
                    else if (lic == "expiration")
                    {
                        features.LicenceType = lic;
                        int expiryDate = int.Parse((string)feature.Attribute("exp_date"), Constants.CultureUS);
                        // exp_date counts seconds from the 1970 epoch, so a value of 86400 gives
                        // one day after it. The resulting DateTime has Unspecified kind.
                        DateTime fine2 = new DateTime(1970, 1, 1).AddSeconds(expiryDate);
                        features.ExpDate = fine2;
                        features.TimeStart = null;
                        features.TotalTime = null;
                    }
                    else if (lic == "trial")
                    {
                        MainViewModel.log.Info("Try license");
                        features.LicenceType = lic;
                        // total_time is a duration in seconds; for example, 2592000 becomes a
                        // TimeSpan of 30 days.
                        var tTimeSec = int.Parse((string)feature.Attribute("total_time"), Constants.CultureUS);
                        var tTime = TimeSpan.FromSeconds(tTimeSec);
                        // A missing or non-numeric time_start falls back to the key's production
                        // date. licinfo.Hasp is filled only further down, so this fallback applies
                        // only after an earlier kept feature has triggered the key read.
                        if (int.TryParse((string)feature.Attribute("time_start"), System.Globalization.NumberStyles.Integer, Constants.CultureUS, out var timeStart1))
                        {
                            features.TimeStart = new DateTime(1970, 1, 1).AddSeconds(timeStart1);
                        }
                        else if (licinfo.Hasp.ProductionDate != null)
                        {
                            features.TimeStart = licinfo.Hasp.ProductionDate.Value;
                        }
                        features.TotalTime = tTime;
                        // if the license was started
                        if (features.TimeStart != null)
                        {
                            // Expiry is start plus total time. A start at the epoch with a total
                            // of 2592000 seconds expires 30 days later.
                            features.ExpDate = features.TimeStart.Value.Add(tTime);
                        }
                        else
                        {
                            features.ExpDate = null;
                        }
                    }
                    if (isNew)
                        licinfo.Features.Add(features);

                    // True for the first kept feature. It is true again only when the recorded
                    // feature was unusable and this one is usable.
                    if (usable == null || (usable == false && us))
                    {
                        licinfo.Hasp.LicenseId = (string)item.Attribute("id");
                        licinfo.Hasp.LicenseType = (string)item.Attribute("type");
                        // production_date uses the same seconds-since-1970 encoding as the feature
                        // dates; a missing attribute throws.
                        licinfo.Hasp.ProductionDate = new DateTime(1970, 1, 1).AddSeconds((int)item.Attribute("production_date"));
                        var result = JsonConvert.SerializeObject(licinfo);
                        MainViewModel.log.Info(" Result -->  $" + result);
                        // Opens a second session on this key alone to fill Customer, Company and
                        // Location.
                        GetLicenseData(licinfo.Hasp);
                        usable = us;
                    }


                }
            }



            return licinfo;
        }

        /// <summary>
        /// Logs into the single key named by key.LicenseId and reads three fixed 100-byte text
        /// fields from its read-only memory, at offsets 0, 100 and 200. A failed login or read
        /// leaves the matching fields unchanged.
        /// </summary>
        private static void GetLicenseData(LicKey key)
        {
            using (Hasp hasp = new Hasp())
            {
                var scope = string.Format(Ldk.licenseScope, key.LicenseId);

                HaspStatus status = hasp.Login(VendorCode.Code, scope);
                if (status == HaspStatus.StatusOk)
                {

                    HaspFile file = hasp.GetFile(HaspFileId.ReadOnly);
                    int size = 100;
                    byte[] data = new byte[size];

                    file.FilePos = 0;
                    if (file.Read(data, 0, data.Length) == HaspStatus.StatusOk)
                    {
                        // Decodes with the platform default encoding. NUL padding becomes spaces
                        // and is trimmed, so a shorter value comes back without padding.
                        key.Customer = System.Text.Encoding.Default.GetString(data).Replace('\0', ' ').Trim();

                    }

                    data = new byte[size];

                    file.FilePos = 100;
                    if (file.Read(data, 0, data.Length) == HaspStatus.StatusOk)
                    {
                        key.Company = System.Text.Encoding.Default.GetString(data).Replace('\0', ' ').Trim();

                    }

                    data = new byte[size];

                    file.FilePos = 200;
                    if (file.Read(data, 0, data.Length) == HaspStatus.StatusOk)
                    {
                        key.Location = System.Text.Encoding.Default.GetString(data).Replace('\0', ' ').Trim();
                    }
                }
            }
        }

        #region Public interface

        /// <summary>
        /// Fills c2v with XML from the run-time: the host fingerprint by default, or update info
        /// when update is true. c2v is cleared first, and the returned status tells whether it was
        /// filled.
        /// </summary>
        public static HaspStatus CreateC2V(ref string c2v, bool update = false)
        {
            c2v = null;
            return Hasp.GetInfo(defaultScope, update ? updateInfo : hostFingerprint, VendorCode.Code, ref c2v);
           
        }
        /// <summary>
        /// Applies a V2C update through the run-time and returns its status; the acknowledgement
        /// text written to result is not used.
        /// </summary>
        public static HaspStatus InstallV2C(string v2c)
        {
            string result = null;
            return Hasp.Update(v2c, ref result);
        }

        #endregion


        
        /// <summary>
        /// Logs into the default feature within the instance scope. It returns null rather than a
        /// status on failure, so callers test for null.
        /// </summary>
        public Hasp LoginDefault()
        {
            Hasp hasp = new Hasp(HaspFeature.Default);
            hasp.Login(VendorCode.Code, scope);
            if (!hasp.IsLoggedIn())
            {
                return null;
            }
            return hasp;
        }

        /// <summary>
        /// Works like LoginDefault, but for the feature given by the caller.
        /// </summary>
        public Hasp Login(HaspFeature feature)
        {
            Hasp hasp = new Hasp(feature);
            hasp.Login(VendorCode.Code, scope);
            if (!hasp.IsLoggedIn())
            {
                return null;
            }
            return hasp;
        }

        /// <summary>
        /// Logs out and disposes a logged-in session, then clears the caller's reference. A null or
        /// logged-out session is left as it is.
        /// </summary>
        protected void Logout(ref Hasp hasp)
        {
            if (hasp == null || !hasp.IsLoggedIn())
            {
                return;
            }
            hasp.Logout();
            hasp.Dispose();
            hasp = null;
        }

    }
}
