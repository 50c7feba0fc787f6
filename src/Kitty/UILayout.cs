using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty
{
	/// <summary>
	/// Lays its children out one after another, NGUI-table style: down a column (Vertical) or along a row
	/// (Horizontal), each child taking the size of its widgets plus padding. Children are taken in the chosen
	/// sorting; inactive ones take no room. Reposition() lays out at once; repositionNow asks for it next frame.
	/// </summary>
	public class UILayout : MonoBehaviour
	{
		public enum Direction
		{
			Vertical,
			Horizontal
		}

		public enum Sorting
		{
			None,
			Forward,
			Reverse,
			Alphabetic,
			Custom
		}

		public Direction direction = Direction.Vertical;

		public Sorting sorting = Sorting.None;

		/// <summary>Space between two children.</summary>
		public float padding;

		public bool hideInactive = true;

		/// <summary>The order used with Sorting.Custom.</summary>
		public Comparison<Transform> onCustomSort;

		/// <summary>Called after each reposition.</summary>
		public Action onReposition;

		private bool mReposition;

		public bool repositionNow
		{
			get { return mReposition; }
			set
			{
				mReposition = value;
				if (value)
				{
					enabled = true;
				}
			}
		}

		public List<Transform> GetChildList()
		{
			Transform t = transform;
			List<Transform> list = new List<Transform>();
			for (int i = 0; i < t.childCount; ++i)
			{
				Transform child = t.GetChild(i);
				if (!hideInactive || child.gameObject.activeSelf)
				{
					list.Add(child);
				}
			}

			switch (sorting)
			{
				case Sorting.Reverse:
					list.Reverse();
					break;
				case Sorting.Alphabetic:
					list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
					break;
				case Sorting.Custom:
					if (onCustomSort != null)
					{
						Sort(list, onCustomSort);
					}
					break;
			}
			return list;
		}

		/// <summary>Places the children one after another from the layout's origin: downwards or rightwards.</summary>
		public void Reposition()
		{
			mReposition = false;
			float offset = 0f;
			foreach (Transform child in GetChildList())
			{
				Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
				Vector3 pos = child.localPosition;
				if (direction == Direction.Vertical)
				{
					// The child's top edge goes to the running offset.
					pos.y = -offset - b.max.y;
					offset += b.size.y + padding;
				}
				else
				{
					// The child's left edge goes to the running offset.
					pos.x = offset - b.min.x;
					offset += b.size.x + padding;
				}
				child.localPosition = pos;
			}

			if (onReposition != null)
			{
				onReposition();
			}
		}

		protected virtual void Start()
		{
			Reposition();
		}

		protected virtual void LateUpdate()
		{
			if (mReposition)
			{
				Reposition();
			}
		}

		// A stable sort: children the comparison holds equal keep their sibling order.
		private static void Sort(List<Transform> list, Comparison<Transform> comparison)
		{
			List<KeyValuePair<int, Transform>> indexed = new List<KeyValuePair<int, Transform>>();
			for (int i = 0; i < list.Count; ++i)
			{
				indexed.Add(new KeyValuePair<int, Transform>(i, list[i]));
			}
			indexed.Sort((a, b) =>
			{
				int c = comparison(a.Value, b.Value);
				return c != 0 ? c : a.Key.CompareTo(b.Key);
			});
			list.Clear();
			foreach (KeyValuePair<int, Transform> pair in indexed)
			{
				list.Add(pair.Value);
			}
		}
	}
}
