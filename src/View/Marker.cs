/*
 * Pairs a readable label with the placeholder token it stands for.
 */
namespace Sdmt.View
{
    public class Marker
    {
        public string Description { get; set; }

        public string MarkerName { get; set; }
    }
}
