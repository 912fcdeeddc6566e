/*
 * Two lock-guarded buffers with a size limit, each raising BufferIsFullEvent on overflow and
 * ItemAddedEvent after an add, both with a null sender and while the lock is still held.
 * ItemBuffer is a FIFO queue that turns away new items once full. ItemPoolBuffer is a list that,
 * when auto-dispose is on, evicts its oldest entry to make room. ItemPoolBuffer also supports
 * lookup and pruning by FrameItem.CaptureDateTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lib.Buffers {
	public class ItemBuffer {
		public ItemBuffer(Int32 maxLimit, string name, bool isAutoDispose = true) {
			BufferName = name;
			_isAutoDispose = isAutoDispose;
			_maxLimit = maxLimit;
			items = new System.Collections.Generic.Queue<Item>();
		}

		public event EventHandler<ItemAddedArgs> ItemAddedEvent;

		private readonly object lockObject = new object();
		private bool _isAutoDispose;
		private System.Collections.Generic.Queue<Item> items;
		public EventHandler<System.EventArgs> BufferIsFullEvent;
		public string BufferName { get; set; }

		private Int32 _maxLimit;

		public Int32 MaxLimit {
			get { return _maxLimit; }
			set { lock(lockObject) { _maxLimit = value; } }
		}

		public Int32 CurrentSize {
			get { lock(lockObject) { return items.Count; } }
		}

		public Boolean IsFull {
			get { lock(lockObject) { return items.Count >= MaxLimit; } }
		}

		public Boolean AddToEnd(Item item, bool isDeleteOthers = false) {
			Boolean isAdded = false;
			lock(lockObject) {
				if(isDeleteOthers)
					DisposeAll();
				// When full, the incoming item is rejected rather than queued, and it is disposed
				// if _isAutoDispose is set, so the caller must not reuse it after a false return;
				// e.g. with MaxLimit 2 and two queued items, a third add returns false.
				if(items.Count >= _maxLimit) {
					if(_isAutoDispose)
						item.Dispose();
					if(BufferIsFullEvent != null)
						BufferIsFullEvent(null, (new System.EventArgs()));
				} else {
					items.Enqueue(item);
					isAdded = true;
					if(ItemAddedEvent != null)
						ItemAddedEvent(null, (new ItemAddedArgs()));
				}
			}
			return isAdded;
		}

		public Item GetFirst() {
			// Removes the oldest item; Queue.Dequeue throws InvalidOperationException on an empty
			// buffer.
			lock(lockObject) { return items.Dequeue(); }
		}

		public System.Collections.Generic.List<Item> GetAll() {
			// Returns a snapshot copy, so the caller can iterate outside the lock while the items
			// stay queued.
			lock(lockObject) { return items.ToList<Item>(); }
		}

		public Item GetCurrent() {
			// Returns the most recently enqueued item without removing it; Enumerable.Last throws
			// on an empty queue.
			lock(lockObject) { return items.Last<Item>(); }
		}

		public void DisposeAll() {
			lock(lockObject) {
				while(items.Count > 0)
					items.Dequeue().Dispose();
			}
		}
	}

	public class ItemPoolBuffer {
		public ItemPoolBuffer(Int32 maxLimit, string name, bool isAutoDispose = true) {
			BufferName = name;
			_isAutoDispose = isAutoDispose;
			_maxLimit = maxLimit;
			items = new System.Collections.Generic.List<FrameItem>();
		}

		public event EventHandler<ItemAddedArgs> ItemAddedEvent;

		private object lockObject = new object();
		private bool _isAutoDispose;
		private List<FrameItem> items;
		public EventHandler<System.EventArgs> BufferIsFullEvent;
		public string BufferName { get; set; }

		private Int32 _maxLimit;

		public Int32 MaxLimit {
			get { return _maxLimit; }
			set { lock(lockObject) { _maxLimit = value; } }
		}

		public Int32 CurrentSize {
			get { lock(lockObject) { return items.Count; } }
		}

		public Boolean IsFull {
			get { lock(lockObject) { return items.Count >= MaxLimit; } }
		}

		public Boolean AddToEnd(FrameItem item, bool isDeleteOthers = false) {
			lock(lockObject) {
				if(isDeleteOthers)
					DisposeAll();
				if(items.Count >= _maxLimit) {
					// With auto-dispose, the oldest entry at index 0 is evicted and the new item
					// still gets appended; e.g. MaxLimit 3 holding 3 items keeps 3 after the add.
					// Without auto-dispose, nothing is evicted and false is returned.
					if(_isAutoDispose && items.Count > 0) {
						var itemToDispose = items[0];
						items.Remove(itemToDispose);
						itemToDispose.Dispose();
					}
					if(BufferIsFullEvent != null)
						BufferIsFullEvent(null, (new System.EventArgs()));
					if(!_isAutoDispose)
						return false;
				}
				items.Add(item);
				if(ItemAddedEvent != null)
					ItemAddedEvent(null, (new ItemAddedArgs()));

				return true;
			}
		}

		public FrameItem GetFirst() {
			lock(lockObject) {
				// Peeks without removing, and yields null instead of throwing when empty.
				if(items.Count > 0)
					return items[0];
				return null;
			}
		}

		public FrameItem GetItem(DateTime dateTime) {
			lock(lockObject) {
				FrameItem itemToReturn = null;
				foreach(var item in items) {
					// Both times are formatted to milliseconds in the invariant culture, so
					// sub-millisecond ticks and DateTimeKind are ignored; the loop does not break,
					// so the last matching item is returned.
					if(item.CaptureDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)
					   == dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)) {
						itemToReturn = item;
					}
				}
				return itemToReturn;
			}
		}

		public void DisposeAll() {
			lock(lockObject) {
				while(items.Count > 0) {
					var itemToDispose = items[0];
					items.Remove(itemToDispose);
					itemToDispose.Dispose();
				}
			}
		}

		public void DisposeEarlierThan(DateTime lastDisposeDate) {
			lock(lockObject) {
				// Matches are gathered first because removing from the list inside its own foreach
				// would throw.
				var itemsToDispose = new List<FrameItem>();
				foreach(var item in items) {
					// The comparison is inclusive, so an item captured exactly at lastDisposeDate
					// is disposed as well.
					if(item.CaptureDateTime <= lastDisposeDate) {
						itemsToDispose.Add(item);
					}
				}
				foreach(var itemToDispose in itemsToDispose) {
					itemToDispose.Dispose();
					items.Remove(itemToDispose);
				}
			}
		}
	}
}
