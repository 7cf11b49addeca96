/*
 * Message payload classes that carry one string, a test, site or recent-file path.
 */
namespace Sdmt
{
    public class LoadTestMessage
    {
        public string Content { get; set; }
    }

    public class LoadSiteMessage
    {
        public string Content { get; set; }
    }

    public class LruMessage
    {
        public string FilePath { get; set; }
    }
}
