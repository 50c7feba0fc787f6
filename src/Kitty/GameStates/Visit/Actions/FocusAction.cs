/*
 * Runs a character focus mode as a visit action: entering it starts focus on the handler, and the
 * handler's end event completes the action before the handler is told that focus ended.
 */
using System;

using Core.AsyncTasks;
using Kitty.GameStates.WorldViewer;
using Kitty.Managers;
using Kitty.Social.Contacts;

namespace Kitty.GameStates.Visit.Actions
{
	/// <summary>
	/// Focus action.  Manages character focus mode.
	/// </summary>
	public class FocusAction : VisitBaseAction
	{
		public FocusAction(IFocusHandler handler)
		{
			this.handler = handler;
			// Subscribed at construction, so an end event raised before OnEnter also completes the
			// action.
			handler.FocusEnded += OnFocusEnded;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			handler.OnBeginFocus();
		}

		private void OnFocusEnded(object sender, EventArgs e)
		{
			Complete();
			handler.OnEndFocus();
		}

		private readonly IFocusHandler handler;
	}
}
