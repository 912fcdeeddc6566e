/*
 * Camera kinds: Network is 0, USB is 1 and Undefined is set to 3, leaving 2 unnamed.
 */
namespace Connection
{
    public enum eCameraType
    {
        Network,
        USB,
        Undefined = 3
    }
}
