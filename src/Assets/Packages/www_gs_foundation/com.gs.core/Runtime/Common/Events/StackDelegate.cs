/*
 * Keeps a list of handlers used as a stack, where only the most recently registered one receives
 * each invocation; the two StackDelegate classes add Invoke over EventHandler types. Register
 * pushes a handler, Unregister removes a matching entry, and Dispose empties the list.
 */
using System;

namespace Core.Events
{
	public class StackDelegateBase<T> : IDisposable 
		where T : class
	{
		public StackDelegateBase ()
		{
		}

		#region Public

		public void Dispose ()
		{
			this.handlers.Clear ();
		}

		public void Register (T handler)
		{
			if (handler == null) { throw new ArgumentNullException("handler"); }
			this.handlers.Add (handler);
		}

		public void Unregister (T handler)
		{
			if (handler == null) { throw new ArgumentNullException("handler"); }
			this.handlers.Remove (handler);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Last registered handler, or null when the list is empty, so Invoke does nothing with no
		/// handlers; after the top is unregistered, the one registered before it takes over.
		/// </summary>
		protected T Top { get { return (this.handlers.Count > 0) ? this.handlers [this.handlers.Count - 1] : null; } }

		private readonly System.Collections.Generic.List<T> handlers = new System.Collections.Generic.List<T> ();

		#endregion
	}

	public class StackDelegate<T> : StackDelegateBase<EventHandler<T>> 
		where T : EventArgs
	{
		public StackDelegate ()
		{
		}

		public void Invoke (object sender, T e)
		{
			if (this.Top != null) { this.Top (sender, e); }
		}
	}
	
	public class StackDelegate : StackDelegateBase<EventHandler>
	{
		public StackDelegate ()
		{
		}
		
		public void Invoke (object sender, EventArgs e)
		{
			if (this.Top != null) { this.Top (sender, e); }
		}
	}
}
