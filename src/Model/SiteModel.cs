/*
 * Declares SiteModel, an empty class with no members or behavior.
 */
namespace Sdmt.Model
{
    public class SiteModel
    {

    }
}
