/*
 * Holds four settable user fields and has no behavior.
 */
namespace Sdmt
{
    class User
    {
        public string Firm { get; set; }
        public string Operator { get; set; }
        public string IdConsumer { get; set; }
        public bool AutomaticLicense { get; set; }
    }
}
