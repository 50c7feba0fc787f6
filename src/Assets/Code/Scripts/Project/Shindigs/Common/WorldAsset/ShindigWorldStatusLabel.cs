/*
 * Sets the text of a world TextMeshPro label. If the label is not assigned, each call logs an
 * error and changes nothing.
 */
using UnityEngine;
using TMPro;
using gs;

namespace Kitty.Shindigs.Common.WorldAsset
{
	public class ShindigWorldStatusLabel : MonoBehaviour
	{
		private static gs.log.Logger logger = LoggerFactory.GetLogger<ShindigWorldStatusLabel>();

		[SerializeField]
		private TextMeshPro label;

		public void SetStatusText(string text)
		{
			if (this.label == null)
			{
				logger.Error("Missing label.");
				return;
			}

			this.label.text = text;
		}
	}
}
