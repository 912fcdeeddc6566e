/*
 * Carries a recording's target folder and its main data location, created empty so callers can
 * fill in file name and index.
 */
using DataBase.Structures;

namespace Core.VideoWriter
{
    public class VideoWriterResults
    {
        public VideoWriterResults(string folderPath)
        {
            this.FolderPath = folderPath;
            this.DataLocationMain = new DataLocation();
        }

        public string FolderPath { get; set; }
        
        public DataLocation DataLocationMain { get; set; }
    }
}
