/*
 * License logs in to the numbered feature through Ldk.Login, logs the session's validity, and
 * returns true only for a non-null, valid session.
 */
using Aladdin.HASP;
using log4net;

namespace Sdmt
{
    public class Feature
    {
        public static bool License(int feature)
        {
            var l = new Ldk();
            using (Hasp hasp = l.Login(new HaspFeature(feature)))
            {
                ViewModel.MainViewModel.log.Info($"Feature.License({feature}) - {hasp?.IsValid()}");
                return hasp != null && hasp.IsValid() ? true : false;
            }
        }
    }
}
