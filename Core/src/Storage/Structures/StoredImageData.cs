/*
 * Containers for one stored record's images: a main and a background entry, each pairing a WPF
 * bitmap for display with a native CVImage. The history row can ride along with them.
 */
using Core.Image;
using System.Windows.Media.Imaging;

namespace Core.Storage.Structures
{
    public class StoredImageDatas
    {
        /// <summary>
        /// Both entries start non-null with null images, so callers such as GetFromFile can set
        /// MainFile.UnmanagedImage without a null check.
        /// </summary>
        public StoredImageDatas()
        {
            this.MainFile = new StoredImageData();
            this.BackgFile = new StoredImageData();
        }

        /// <summary>
        /// MainFile
        /// </summary>
        public StoredImageData MainFile { get; set; }

        /// <summary>
        /// BackgFile
        /// </summary>
        public StoredImageData BackgFile { get; set; }

        /// <summary>
        /// History data.
        /// </summary>
        public DataBase.Structures.HistoryData HistoryData { get; set; }
    }

    public class StoredImageData
    {
        public StoredImageData()
        {
        }

        /// <summary>
        /// Used by the memory buffer path to carry both images of a buffered capture item at once.
        /// </summary>
        public StoredImageData(BitmapImage imageToDisplay, CVImage unmanagedImage)
        {
            this.ImageToDisplay = imageToDisplay;
            this.UnmanagedImage = unmanagedImage;
        }

        /// <summary>
        /// ImageToDisplay
        /// </summary>
        public BitmapImage ImageToDisplay { get; set; }

        /// <summary>
        /// UnmanagedImage
        /// </summary>
        public CVImage UnmanagedImage { get; set; }
    }
}
