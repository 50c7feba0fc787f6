/*
 * Projects a 3D target into UI space and keeps a marker over it. Init stores the target, game
 * camera and catchable data, sets the icon, the empty-state sprite and the quantity label, then
 * places the marker once. Update keeps repositioning it each frame until the catchable is marked
 * caught. Dispose clears the stored references, which stops Update from moving it.
 */
using System;
using UnityEngine;

using Kitty.Managers;

namespace Kitty.ScrollGame
{
	public class ChunkObjectMarker : MonoBehaviour
	{
		[SerializeField]
		private float yOffset;

		[SerializeField]
		private Kitty.UI.UIAsyncTexture icon;
		protected UI.UIAsyncTexture Icon{ get { return icon; } }

		[SerializeField]
		private TMPro.TextMeshPro quantityLabel;
		[SerializeField]
		private GameObject noCatchableSprite;

		protected Transform Target { get; private set; }
		protected Camera GameCamera { get; private set; }
		protected CatchableVO CatchableVO { get; private set; }

		/// <summary>
		/// Subclasses can set this to false so Init leaves the icon texture untouched.
		/// </summary>
		protected bool handleSetIcon = true;
		
		public virtual void Init(Transform target, Camera gameCamera, CatchableVO catchableVO)
		{			
			Target = target;
			GameCamera = gameCamera;
			CatchableVO = catchableVO;
			// An amount of zero shows the no-catchable sprite instead of the icon. The quantity
			// label only appears above one, so an amount of 1 hides it.
			bool noCatchable = catchableVO.ItemAmount == 0;
			
			if (handleSetIcon)
				icon.TextureAssetId = ItemManager.GetIconAssetKey(CatchableVO.ItemId);

			if (noCatchableSprite != null)
			{
				noCatchableSprite.SetActive(noCatchable);
				if(icon != null)
					icon.gameObject.SetActive(!noCatchable);
			}
				
			
			if (quantityLabel != null)
			{
				quantityLabel.text = catchableVO.ItemAmount.ToString();
				quantityLabel.gameObject.SetActive(catchableVO.ItemAmount>1);
			}
			
			UpdatePosition();
		}
		
		public virtual void Dispose()
		{
			CatchableVO = null;
			GameCamera = null;
			Target = null;
		}

		public virtual void PlayAnimIntro()
		{
			gameObject.SetActive(true);
		}

		public virtual void PlayAnimOutro(Action onComplete = null)
		{
			gameObject.SetActive(false);
			if (onComplete != null)
			{
				onComplete();
			}
		}
		
		public void Update()
		{			
			// Returns early before Init and after Dispose, because both references are null then.
			if (Target == null || CatchableVO == null)
			{
				return;
			}

			if (!CatchableVO.Caught)
			{
				UpdatePosition();
			}
		}

		protected void UpdatePosition()
		{
			if (Target != null)
			{
				Vector3 screenPos = GameCamera.WorldToScreenPoint(Target.position);	
				// Depth from the game camera is dropped so that only the screen x and y carry over
				// into the UI camera's conversion.
				screenPos.z = 0f;
				transform.position = UICamera.mainCamera.ScreenToWorldPoint(screenPos);
				// The offset is added in local space after the world placement, so yOffset is
				// measured in the parent's units.
				transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y+yOffset, transform.localPosition.z);
			}
		}

		public virtual void OnCaught()
		{
		}
	}
}
