using System.Collections.Generic;
using System.Text.Json;
using Lib.DbTools;
using Lib.ImageProcessing;

namespace Lib.StringConverters {
	/// <summary>MetaInfo to and from the text stored in the history table (JSON).</summary>
	public static class MetaInfoConverter {
		public static string Metainfo2String(MetaInfo metaInfo) {
			return JsonSerializer.Serialize(metaInfo);
		}

		/// <summary>Never null: text that is empty or not a MetaInfo gives an empty MetaInfo.</summary>
		public static MetaInfo StringToMetaInfo(string text) {
			MetaInfo metaInfo = null;
			if(!string.IsNullOrWhiteSpace(text)) {
				try {
					// Malformed JSON gives an empty MetaInfo instead of failing the read.
					metaInfo = JsonSerializer.Deserialize<MetaInfo>(text);
				} catch(JsonException) {
				}
			}
			// This also covers the text "null", which deserializes to null.
			if(metaInfo == null)
				metaInfo = new MetaInfo();
			return metaInfo;
		}
	}

	public static class TagConverter {
		public static string TaggedRoisToString(List<TaggedRoi> taggedRois) {
			return JsonSerializer.Serialize(taggedRois);
		}
	}
}
