/*
 * Data classes that GetInfo fills from a license key. LicInfo groups the key's identity and memory
 * text (LicKey) with one LicFeatureInfo per recognised feature id, whose dates depend on its
 * licence type.
 */
using System;
using System.Collections.Generic;
using Sdmt.Classes;

namespace Sdmt
{
    public class LicInfo
    {
        public LicKey Hasp { get; set; }
        public List<LicFeatureInfo> Features { get; set; }
        public LicenseData UsbLicense { get; set; }
        public bool HasUsbLicense { get; set; }

        /// <summary>
        /// Starts with an empty key record and feature list, so CheckFeatures can fill them without
        /// null checks.
        /// </summary>
        public LicInfo()
        {
            Hasp = new LicKey();
            Features = new List<LicFeatureInfo>();
            UsbLicense = null;
            HasUsbLicense = false;
        }
    }

    public class LicKey
    {
        public string LicenseId { get; set; }
        public string LicenseType { get; set; }
        public DateTime? ProductionDate { get; set; }
        public string Customer { get; set; }
        public string Company { get; set; }
        public string Location { get; set; }


    }

    public class LicFeatureInfo
    {

        public int Id { get; set; }

        /// <summary>
        /// Null until read from the key; once true, CheckFeatures keeps it true.
        /// </summary>
        public bool? Usable { get; set; }
        public string LicenceType { get; set; }
        public DateTime? TimeStart { get; set; }
        public TimeSpan? TotalTime { get; set; }
        public DateTime? ExpDate { get; set; }
    }
}
