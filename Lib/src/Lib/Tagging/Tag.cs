using System;
using System.Collections.Generic;

namespace Lib.Tagging {
	/// <summary>A category given to a contour; Confidence in percent (0-100).</summary>
	public class Tag {
		public string ID { get; set; }
		public string Name { get; set; }
		public double Confidence { get; set; }
	}

	public static class TagMapping {
		/// <summary>Display name of a tag id; the category ids are already readable names.</summary>
		public static string GetName(string tagId) {
			return tagId;
		}

		/// <summary>One Tag per category whose confidence (response 0..1) reaches minConfidencePerc.</summary>
		public static List<Tag> ConvertResponse(double minConfidencePerc, float[] response, List<string> categories) {
			var tags = new List<Tag>();
			// Values beyond the shorter of the two lists are ignored.
			int count = Math.Min(response.Length, categories.Count);
			for(int i = 0; i < count; i++) {
				// A response of 0.5 gives 50.0, and with minConfidencePerc 50 it is kept, because
				// the bound is inclusive.
				double confidence = response[i] * 100.0;
				if(confidence >= minConfidencePerc)
					tags.Add(new Tag { ID = categories[i], Name = GetName(categories[i]), Confidence = confidence });
			}
			return tags;
		}
	}
}
