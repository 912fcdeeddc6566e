/*
 * Answer to a DataRequest, holding the image, its display bitmap and a status text. Dispose
 * releases the image and drops the bitmap reference, and leaves the request untouched.
 */
namespace Core.Processes.Structures
{
    using Core.Image;
    using DataBase.Structures;
    using System;
    using System.Windows.Media.Imaging;

    public class RequestedData : RequestedItem
    {
        public String Info { get; set; }
        public DataRequest Request {get; set;}
        public CVImage Image { get; set; }
        public BitmapImage BitmapImage { get; set; }
        public int CategoryIndex { get; set; }
        public bool IsProcessing { get; set; }
        public override void Dispose()
        {
            if (Image != null)
            {
                Image.Dispose();
            }

            this.BitmapImage = null;
        }
    }
}
