using System;
using System.Drawing;

namespace Talrenix.Imaging {
	/// <summary>
	/// Subclasses carry any further decorator state next to the shared Bitmap and Graphics fields.
	/// </summary>
	public abstract class State {
		public Bitmap   Bitmap;
		public Graphics Graphics;
	}

	/// <summary>
	/// Serves as container for the state of a decorator application.
	/// </summary>
	public class DecoratorEventArgs : EventArgs {
		private State  _s;

		public State State {
			get { return _s; }
		}

		/// <summary>
		/// The state object is kept by reference, so handlers see and change the caller's instance.
		/// </summary>
		public DecoratorEventArgs (State s) {
			_s = s;
		}
	}
}
