/*
 * Buffered frame that carries the capture time used for lookup and pruning.
 */
using System;
using System.Drawing.Imaging;
using DbTools;
using System.Collections.Concurrent;

namespace Lib.Buffers {
	public interface FrameItem : Item, IDisposable {
		DateTime CaptureDateTime { get; }
	}
}
