/*
 * Plain data holder for a license's ID, holder name, affiliation, location, and registration and
 * expiration dates.
 */
using System;
using System.Management;

namespace Sdmt.Classes
{
    public class USBDataLicense
    {
        public string LicenseID { get; set; }
        public string UserName { get; set; }
        public string Affiliation { get; set; }
        public string Location { get; set; }
        public DateTime Registration { get; set; }
        public DateTime Expiration { get; set; }
    }
}
