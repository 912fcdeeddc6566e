using System;
using System.Collections.Generic;
using System.Drawing;
using Lib.Tagging;

namespace Lib.Ip {
	/// <summary>An outline found in a frame, with the tags given to it.</summary>
	public class Contour {
		public Contour() {
		}

		/// <summary>
		/// The given list replaces the default empty one. Passing null leaves ContourPoints null.
		/// </summary>
		public Contour(List<Point> points) {
			ContourPoints = points;
		}

		public List<Point> ContourPoints { get; set; } = new List<Point>();
		/// <summary>
		/// Has no initialiser, so it is null until it is set.
		/// </summary>
		public List<Tag> Tags { get; set; }
		public eTaggers Tagger { get; set; }
		public DateTime Updated { get; set; }
	}
}
