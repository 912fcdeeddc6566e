/*
 * Rotation options, with ROTATE_NONE = -1 so the rotations take 0, 1 and 2.
 */
using System.Drawing.Imaging;

namespace Lib.ImageProcessing {
	public enum eRotateFlags {
		ROTATE_NONE = -1,
		ROTATE_90_CLOCKWISE,
		ROTATE_180,
		ROTATE_90_COUNTERCLOCKWISE
	};
}
