/*
 * Declares an internal class with no members.
 */
namespace Core.CoreInterface.Structures
{
    class AddRemoveDevice
    {
    }
}
