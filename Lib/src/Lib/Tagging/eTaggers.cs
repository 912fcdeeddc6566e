/*
 * Kinds of source that can apply a tag, including a no-tagger value.
 */
namespace Lib.Tagging {
	public enum eTaggers {
		NoTagger,
		User,
		AI,
		System,
	}
}
