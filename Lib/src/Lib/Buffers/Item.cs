/*
 * Marker interface for disposable buffer items, plus empty item-added event arguments.
 */
using System;

namespace Lib.Buffers {
	public interface Item : IDisposable {
	}

	public class ItemAddedArgs : EventArgs {
	}
}
