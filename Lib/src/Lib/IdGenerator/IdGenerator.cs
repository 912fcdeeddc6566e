using System;

namespace Lib.IdGenerator {
	public static class IdGenerator {
		/// <summary>A new unique id of [0-9a-f]; used as a table and folder name.</summary>
		public static string GenerateId() {
			// "N" gives 32 lowercase hex digits with no hyphens or braces.
			return Guid.NewGuid().ToString("N");
		}
	}
}
