/*
 * Exposes the constant vendor code string as the read-only property Code.
 */
namespace Sdmt
{
    public class VendorCode
    {
        const string vendorCodeString = "YOUR_VENDOR_CODE";
        public static string Code => vendorCodeString;    
    }
}
