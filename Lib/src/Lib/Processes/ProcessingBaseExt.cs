/*
 * Runs a worker on a background thread. The constructor registers it with ThreadManager and can
 * start it at once; Start creates a thread that runs Init and then Process, and Stop sets the
 * shared volatile _stop flag and joins the thread. The default Process waits on _nextSourceItem
 * for up to 200 ms, wakes on AddItem, ItemAddedEvent or Stop, and drains the buffer through
 * ProcessItem. Any exception goes to OnException, and an exception thrown by OnException itself is
 * swallowed.
 */
using System;
using System.Threading;
using Lib.Buffers;
using Lib.Processors;

namespace Lib.Processes {
	/// <summary>
	/// A worker thread that takes the items of its input buffer one by one (ProcessItem),
	/// or runs its own loop (Process override). The bool of the constructors starts it at once.
	/// </summary>
	public class ProcessingBaseExt {
		protected string _name;
		protected volatile bool _stop;
		protected volatile bool _cleanUpOne;
		/// <summary>
		/// An auto-reset event keeps only one signal, so several Sets before a wait wake it once.
		/// Nothing is lost, because the drain loop empties the whole buffer.
		/// </summary>
		protected EventWaitHandle _nextSourceItem = new AutoResetEvent(false);
		protected ItemBuffer _inputBuffer;

		private readonly object _threadLock = new object();
		private Thread _thread;
		private bool _isFirstStart;

		public ProcessingBaseExt(ItemBuffer inputBuffer, bool isAutoStart) {
			_inputBuffer = inputBuffer;
			_inputBuffer.ItemAddedEvent += OnItemAdded;
			Create(isAutoStart);
		}

		public ProcessingBaseExt(int bufferSize, bool isAutoStart)
			: this(new ItemBuffer(bufferSize, "ProcessingBuffer", false), isAutoStart) {
		}

		/// <summary>
		/// Leaves _inputBuffer null, so a subclass built this way needs its own Process and cannot
		/// use AddItem.
		/// </summary>
		public ProcessingBaseExt(bool isAutoStart) {
			Create(isAutoStart);
		}

		private void Create(bool isAutoStart) {
			ThreadManager.Register(this);
			if(isAutoStart) {
				_isFirstStart = true;
				Start();
			}
		}

		public bool Start() {
			lock(_threadLock) {
				// A live thread that is not stopping is reused; a stopping one gets up to 2 s to
				// end before its replacement starts.
				if(_thread != null && _thread.IsAlive) {
					if(!_stop)
						return true;
					_thread.Join(2000);
				}
				_stop = false;
				_thread = new Thread(Run) { IsBackground = true, Name = _name };
				_thread.Start();
				return true;
			}
		}

		public void Stop() {
			Thread thread;
			lock(_threadLock) {
				_stop = true;
				thread = _thread;
			}
			// Wakes a pending wait at once instead of after up to 200 ms. The join is skipped when
			// Stop runs on the worker itself, which would otherwise wait for its own end.
			_nextSourceItem.Set();
			if(thread != null && thread != Thread.CurrentThread)
				thread.Join(2000);
		}

		public bool AddItem(Item item, bool isDeleteOthers = false) {
			bool isAdded = _inputBuffer.AddToEnd(item, isDeleteOthers);
			_nextSourceItem.Set();
			return isAdded;
		}

		private void OnItemAdded(object sender, ItemAddedArgs e) {
			_nextSourceItem.Set();
		}

		private void Run() {
			if(_isFirstStart) {
				// started by the base constructor: let the subclass constructor set its fields first
				_isFirstStart = false;
				Thread.Sleep(100);
			}
			if(Thread.CurrentThread.Name == null && _name != null)
				Thread.CurrentThread.Name = _name;
			try {
				Init();
				Process();
			} catch(Exception e) {
				HandleException(e);
			}
		}

		private void HandleException(Exception e) {
			try {
				OnException(e);
			} catch(Exception) {
				// an unhandled exception would end the program; the worker goes on
			}
		}

		protected virtual void Init() {
		}

		protected virtual void Process() {
			while(!_stop) {
				_nextSourceItem.WaitOne(200);
				if(_stop)
					break;
				if(_cleanUpOne) {
					_cleanUpOne = false;
					try {
						OnCleanupOne();
					} catch(Exception e) {
						HandleException(e);
					}
				}
				// _stop is checked between items, so Stop ends the drain after the current
				// ProcessItem returns; this loop never disposes items.
				while(!_stop && _inputBuffer.CurrentSize > 0) {
					Item item;
					try {
						item = _inputBuffer.GetFirst();
					} catch(InvalidOperationException) {
						break;
					}
					try {
						ProcessItem(item);
					} catch(Exception e) {
						HandleException(e);
					}
				}
			}
		}

		protected virtual void ProcessItem(Item item) {
		}

		protected virtual void OnCleanupOne() {
		}

		protected virtual void OnException(Exception e) {
		}
	}
}
