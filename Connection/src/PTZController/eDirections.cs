/*
 * Lists the eleven commands PTZMove accepts by name: eight pan/tilt directions, two zooms and
 * Stop.
 */
namespace Connection.PTZController
{
    public enum eDirections
    {
        Up, Down, Left, Right,
        LeftUp,LeftDown, RightUp, RightDown,
        In,Out, Stop
    }
}
