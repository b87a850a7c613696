/*
 * Declares an empty public class with no members or behaviour.
 */
namespace SupportToolDataAccessLayer
{
    public class PlaceholderRecord
    {
    }
}
