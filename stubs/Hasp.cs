// Stand-in for the Aladdin HASP / Sentinel LDK licensing API (Aladdin.HASP). The dongle is a
// device this machine doesn't have: every login reports that no key was found, no session is
// valid and no information or update is given. Nothing here throws.
using System;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk,
        FeatureExpired,
        ContainerNotFound,
    }

    public enum HaspFileId
    {
        ReadOnly,
    }

    public class HaspFeature
    {
        public HaspFeature(int feature) { Feature = feature; }
        public int Feature { get; }
        public static HaspFeature Default { get; } = new HaspFeature(0);
    }

    public class HaspFile
    {
        public int FilePos { get; set; }

        public HaspStatus Read(byte[] buffer, int offset, int length) => HaspStatus.ContainerNotFound;
    }

    public class Hasp : IDisposable
    {
        public Hasp() : this(HaspFeature.Default) { }
        public Hasp(HaspFeature feature) { Feature = feature; }

        public HaspFeature Feature { get; }

        public HaspStatus Login(string vendorCode) => HaspStatus.ContainerNotFound;
        public HaspStatus Login(string vendorCode, string scope) => HaspStatus.ContainerNotFound;
        public bool IsValid() => false;
        public bool IsLoggedIn() => false;
        public HaspStatus Logout() => HaspStatus.ContainerNotFound;
        public HaspFile GetFile(HaspFileId fileId) => new HaspFile();

        public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info) => HaspStatus.ContainerNotFound;
        public static HaspStatus Update(string updateData, ref string acknowledgeData) => HaspStatus.ContainerNotFound;

        public void Dispose() { }
    }
}
