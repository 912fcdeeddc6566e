/*
 * Locates one stored frame by file name and frame index, as read from the history table's fileName
 * and frameIndex columns.
 */
namespace DataBase.Structures
{
    public class DataLocation
    {
        public long Index { get; set; }
        public string FileName { get; set; }
    }
}
