/*
 * Event data carrying the new state of a CRM account flag as an untyped object.
 */
using System;

namespace Kitty.CRM
{
	public class CrmAccountFlagChangedEventArgs : EventArgs
	{
		public CrmAccountFlagChangedEventArgs(object newFlagState)
		{
			NewFlagState = newFlagState;
		}

		public object NewFlagState { get; private set; }
	}
}
