using System.Collections.Generic;
using Lib.Ip;

namespace Lib.ImageProcessing {
	/// <summary>What the analysis found in one frame.</summary>
	public class MetaInfo {
		/// <summary>
		/// A new instance starts with an empty list, but the setter can still assign null.
		/// </summary>
		public List<Contour> Contours { get; set; } = new List<Contour>();
	}
}
