using Core.StateMachine;
using UnityEngine;
using Kitty.Cards;
using Kitty.DataModel;
using Kitty.GameStates.World.Chests;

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
