/*
 * Disposable display view model with a content id, fullscreen state and a content flag.
 */
using System;

namespace Lib.ViewModel.Interfaces {
	public interface IDisplayViewModel : IDisposable {
		string ContentId { get; }

		Boolean IsFullscreen { get; set; }

		bool HasContent { get; }
	}
}
