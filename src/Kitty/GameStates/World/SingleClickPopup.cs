using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// Put on a world object (or one of its parents), it makes a tap on the object show a one button popup with its
	/// title and body (localization ids).
	/// </summary>
	public class SingleClickPopup : MonoBehaviour
	{
		[SerializeField]
		private string titleLocId;

		[SerializeField]
		private string bodyLocId;

		public string TitleText
		{
			get { return LocalizationUtils.Get(titleLocId); }
		}

		public string BodyText
		{
			get { return LocalizationUtils.Get(bodyLocId); }
		}
	}
}
