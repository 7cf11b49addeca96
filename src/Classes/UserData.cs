/*
 * Data shapes serialized to JSON inside USB license files: a license with its holder, keys, dates,
 * type and code, the holder's details, and per-key activation data.
 */
using System;
using System.Collections.Generic;

namespace Sdmt.Classes
{
    public class LicenseData
    {
        public UserData UserData { get; set; }
        public List<LicenseKey> LicenseKey { get; set; }
        public DateTime RegistrationDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string LicenseType { get; internal set; }
        public string LicenseCode { get; set; }

        /// <summary>
        /// Starts with an empty holder and an empty key list so a new license can be filled in
        /// without null checks. JSON input can still set either one to null.
        /// </summary>
        public LicenseData()
        {
            UserData = new UserData();
            LicenseKey = new List<LicenseKey>();
        }
    }

    public class UserData
    {
        public int UserId { get; set; }
        public string Name { get; set; }
        public string SurName { get; set; }
        public string Email { get; set; }
        public string Affiliation { get; set; }
        public string Location { get; set; }

        public DateTime? UserRegistration { get; set; }

        public UserData()
        {
            Name = "";
            SurName = "";
            Affiliation = "";
            Location = "";
            Email = "";
            UserRegistration = null;
            UserId = 0;
        }
    }

    public class LicenseKey
    {
        public string Key { get; set; }
        public DateTime? ActivationDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool IsActivated { get; set; }
        public string PNPDeviceID { get; set; }

        /// <summary>
        /// Each key starts inactive, with an empty value and device ID and no dates, until
        /// activation data fills it in.
        /// </summary>
        public LicenseKey()
        {
            Key = String.Empty;
            PNPDeviceID = String.Empty;
            ExpirationDate = null;
            IsActivated = false;
            ActivationDate = null;
        }
    }
}
