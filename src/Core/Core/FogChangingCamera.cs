/*
 * Turns scene fog on or off for this camera's render only, and restores the previous global
 * setting after the camera draws.
 */
using UnityEngine;

namespace Core
{
	public class FogChangingCamera : MonoBehaviour
	{

		public bool EnableFog = true;
		bool initialFogState = false;
		
		void OnPreRender() {
			initialFogState = RenderSettings.fog;
			RenderSettings.fog = EnableFog;
		}
		
		void OnPostRender() {
			RenderSettings.fog = initialFogState;
		}
	}
}
