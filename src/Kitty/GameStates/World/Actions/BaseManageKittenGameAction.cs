/*
 * Base action that stores the kitten given at construction, for derived kitten-management actions
 * to use.
 */
using UnityEngine;
using Kitty.DataModel;

namespace Kitty.GameStates.World.Actions
{
	public class BaseManageKittenGameAction : BaseAction
	{
		protected Kitten kitten;

		public BaseManageKittenGameAction(Kitten kitten)
			: base()
		{
			this.kitten = kitten;
		}
	}
}
