using UnityEngine;

namespace Kitty.ScrollGame
{
	/// <summary>Shows the area a tool with a radius will act on.</summary>
	public interface IRadiusIndicator
	{
		bool Active { set; }

		float Radius { set; }

		Vector3 Position { set; }
	}
}
