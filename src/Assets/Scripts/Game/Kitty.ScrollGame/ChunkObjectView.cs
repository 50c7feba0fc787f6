/*
 * A placed object in a chunk, identified by chunk id and guid. Init positions it from its
 * definition and records each highlight renderer's colour, so SetSelection can tint the renderers
 * and later restore them. Trigger enter and exit events with ObstacleView colliders maintain the
 * obstruction list, and an obstruction is also dropped when it raises its own removal event.
 * OnComplete raises ObjectRemovedEvent and then passes the guid to the remove callback. The base
 * targeting checks return false, and Catch, Destroy and Reveal only invoke their callbacks,
 * leaving real behaviour to subclasses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Kitty.Managers;

namespace Kitty.ScrollGame
{
	public class ChunkObjectView : MonoBehaviour 
	{
		[SerializeField]
		protected Renderer[] renderersToHighlight;
		
		[SerializeField]
		protected Color validSelectColor = Color.green;
		
		[SerializeField]
		protected Color invalidSelectColor = Color.red;
		/// <summary>
		/// Matches renderersToHighlight by index. It is null before Init and after Dispose, which
		/// makes SetSelection do nothing.
		/// </summary>
		protected Color[] defaultColors;
		
		public int ChunkId { get; private set; }
		public string Guid { get; private set; }
		
		private Action<string> removeObject;
		public event Action<ChunkObjectView> ObjectRemovedEvent;
		
		private List<ChunkObjectView> obstructions = new List<ChunkObjectView>();
		public List<ChunkObjectView> Obstructions { get { return obstructions; } }


		[SerializeField]
		private Vector3 previewBoxSize = Vector3.one;
		public virtual Vector3 PreviewBoxSize
		{
			get { return previewBoxSize; }
		}

		public void Init(int chunkId, string guid, Action<string> removeObject, ChunkObjectDef def)
		{
			ChunkId = chunkId;
			Guid = guid;
			this.removeObject = removeObject;

			transform.localPosition = def.Position;
			transform.localRotation = def.Rotation;
			// If no renderers were assigned in the inspector, every child renderer whose material
			// has a _Color property is used instead.
			if (renderersToHighlight.Length == 0)
			{
				renderersToHighlight = GetComponentsInChildren<Renderer>().Where(x => x.material.HasProperty("_Color")).ToArray();
			}
			defaultColors = renderersToHighlight.Select(x => x.material.color).ToArray();
		}

		public virtual void Dispose()
		{
			defaultColors = null;
			obstructions.Clear();
			removeObject = null;
		}

		public void OnComplete()
		{
			if (ObjectRemovedEvent != null)
			{
				ObjectRemovedEvent(this);
			}

			if (removeObject != null)
			{
				removeObject(Guid);
			}
		}

		public virtual void SetSelection(ChunkObjectSelection selection)
		{
			if (defaultColors == null)
			{
				return;
			}
			for (int i=0; i<renderersToHighlight.Length; i++)
			{
				// A selection value not listed here leaves the colours as they are.
				switch (selection)
				{
					case ChunkObjectSelection.None:
						renderersToHighlight[i].material.color = defaultColors[i];
						break;
					case ChunkObjectSelection.Valid:
						renderersToHighlight[i].material.color = validSelectColor;
						break;
					case ChunkObjectSelection.Invalid:
						renderersToHighlight[i].material.color = invalidSelectColor;
						break;
				}
			}
		}

		public bool IsObjectObstructed()
		{
			return obstructions.Count > 0;
		}

		public virtual bool CanBeTargeted(SGToolInteraction interaction)
		{
			return false;
		}

		public virtual bool IsValidTarget(SGToolInteraction interaction) 
		{
			return false;
		}

		public virtual void Catch(CatchableVO catchableVO, Camera gameCamera, Transform dooberTarget, Action catchComplete)
		{
			if (catchComplete != null)
			{
				catchComplete();
			}
		}

		public virtual void Destroy(Action destroyComplete)
		{
			if (destroyComplete != null)
			{
				destroyComplete();
			}
		}

		public virtual void Reveal(CatchableVO catchableVO, bool playAnim = true, Action revealComplete = null)
		{
			if (revealComplete != null)
			{
				revealComplete();
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			ObstacleView otherObstacle = other.GetComponentInParent<ObstacleView>();
			// The Contains check keeps an obstacle with several colliders from being added or
			// subscribed more than once.
			if (otherObstacle != null && !obstructions.Contains(otherObstacle))
			{
				obstructions.Add(otherObstacle);
				otherObstacle.ObjectRemovedEvent += RemoveObstacle;
			}
		}

		private void OnTriggerExit(Collider other)
		{
			ObstacleView otherObstacle = other.GetComponentInParent<ObstacleView>();
			if (otherObstacle != null && obstructions.Contains(otherObstacle))
			{
				RemoveObstacle(otherObstacle);
			}
		}

		private void RemoveObstacle(ChunkObjectView objectView)
		{
			// Unsubscribing here covers both a trigger exit and the obstacle's own removal, so the
			// handler is not left attached.
			objectView.ObjectRemovedEvent -= RemoveObstacle;
			obstructions.Remove(objectView);
		}
	}
}
