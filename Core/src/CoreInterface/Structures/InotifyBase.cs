/*
 * Brings the library's InotifyBase into this namespace unchanged, adding no members.
 */
namespace Core.CoreInterface.Structures
{
    public class InotifyBase : Lib.SystemComponentModel.InotifyBase
    {
    }
}
