using System.Collections.Generic;
using Lib.ImageProcessing;

namespace Lib.DbTools {
	/// <summary>The categories given to one region of interest.</summary>
	public class TaggedRoi {
		/// <summary>
		/// The list is kept by reference, so later changes to it by the caller show up here.
		/// </summary>
		public TaggedRoi(int roiIndex, List<CategoryTag> tags) {
			RoiIndex = roiIndex;
			Tags = tags;
		}

		public int RoiIndex { get; set; }
		public List<CategoryTag> Tags { get; set; }
	}
}
