/*
 * Puts a bouncing arrow over a target as one step of a command chain. Start finds the target from
 * the command data and passes that data to CreateArrowFromCommandData. CreateArrowFromCommandData
 * turns loosely typed values (vectors, numbers, enum names) into the property map that
 * UIBouncingArrowManager.Create takes. Because it is static, it can also be called without a
 * command instance. Start calls Complete even when no target is found.
 */
using System.Collections.Generic;
using Core;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI;
using UnityEngine;

namespace Kitty.Command
{
	/// <summary>
	/// Shows a bouncing arrow over a target: a UI object found by its ObjectId ("object-id") or a building of the world
	/// ("building-id"). The arrow's look comes from the arrow parameters (facing direction, position offset, bounce
	/// distance and period). The arrow stays until its target is clicked; the command completes as soon as the arrow
	/// is up, unless a subclass clears completeImmediately to wait for something else.
	/// </summary>
	public class ShowBouncingArrowCommand : BaseCommand
	{
		public const string OBJECT_ID_KEY = "object-id";
		public const string ARROW_FACING_DIRECTION_KEY = "arrow-facing-direction";
		public const string ARROW_POSITION_OFFSET_KEY = "arrow-position-offset";
		public const string ARROW_BOUNCE_DISTANCE_KEY = "arrow-bounce-distance";
		/// <summary>
		/// Read only when arrow-bounce-distance is absent from the data.
		/// </summary>
		public const string BOUNCE_DISTANCE_KEY = "bounce-distance";
		public const string ARROW_BOUNCE_PERIOD_KEY = "arrow-bounce-period";
		/// <summary>
		/// Used both as the data key and as the property name passed to the arrow, so it must match
		/// what the arrow reads.
		/// </summary>
		public const string DESTROY_ON_TARGET_CLICK_KEY = "destroyOnTargetClick";
		public const string DESTROY_ON_ANY_CLICK_KEY = "destroy-on-any-click";

		protected UIBouncingArrow arrow;

		/// <summary>
		/// A subclass that sets this to false must call Complete itself, because Start will not.
		/// </summary>
		protected bool completeImmediately = true;

		public ShowBouncingArrowCommand() : base()
		{
		}

		public override void Start()
		{
			Transform target = null;
			bool isTargetUIObject = false;

			string objectId = gs.data.Data.Opt<string>(data, OBJECT_ID_KEY, null);
			if (!string.IsNullOrEmpty(objectId))
			{
				GameObject go = ObjectIdManager.FindGameObjectByObjectId(objectId);
				if (go != null)
				{
					target = go.transform;
					isTargetUIObject = go.GetComponentInParent<UIRoot>() != null;
				}
			}
			else
			{
				string buildingId = gs.data.Data.Opt<string>(data, BUILDING_ID_KEY, null);
				if (!string.IsNullOrEmpty(buildingId))
				{
					BaseBuilding building = BuildingManager.GetBuilding(buildingId);
					if (building != null)
					{
						target = building.transform;
					}
				}
			}

			if (target == null)
			{
				logger.Error("No target for the bouncing arrow (object id '{0}', building id '{1}')", objectId, gs.data.Data.Opt<string>(data, BUILDING_ID_KEY, null));
				Complete();
				return;
			}

			// The arrow is kept in the field so that subclasses can reach it after Start.
			arrow = CreateArrowFromCommandData(data, target, isTargetUIObject);
			if (completeImmediately)
			{
				Complete();
			}
		}

		/// <summary>Shows an arrow over the target, set up from arrow parameters in a command's data.</summary>
		public static UIBouncingArrow CreateArrowFromCommandData(Dictionary<string, object> data, Transform target, bool isTargetUIObject = false)
		{
			Dictionary<string, object> arrowProperties = new Dictionary<string, object>();
			arrowProperties["targetTransform"] = target;
			arrowProperties["isTargetUIObject"] = isTargetUIObject;
			arrowProperties["offset"] = ReadVector(data, ARROW_POSITION_OFFSET_KEY);
			arrowProperties["facingDirection"] = ReadFacingDirection(data);
			// When arrow-bounce-distance is present but unreadable, the result is zero and
			// bounce-distance is not tried.
			Vector3 bounce = gs.data.Data.Has(data, ARROW_BOUNCE_DISTANCE_KEY) ? ReadVector(data, ARROW_BOUNCE_DISTANCE_KEY) : ReadVector(data, BOUNCE_DISTANCE_KEY);
			// The z component is dropped because the arrow bounces in two dimensions.
			arrowProperties["bounceDistance"] = new Vector2(bounce.x, bounce.y);
			arrowProperties["bouncePeriod"] = ReadFloat(data, ARROW_BOUNCE_PERIOD_KEY, UIBouncingArrow.DEFAULT_BOUNCE_PERIOD);
			arrowProperties[DESTROY_ON_TARGET_CLICK_KEY] = gs.data.Data.Opt<bool>(data, DESTROY_ON_TARGET_CLICK_KEY, true);
			arrowProperties[DESTROY_ON_ANY_CLICK_KEY] = gs.data.Data.Opt<bool>(data, DESTROY_ON_ANY_CLICK_KEY, false);
			return UIBouncingArrowManager.Create(arrowProperties);
		}

		private static Vector3 ReadVector(Dictionary<string, object> data, string key)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value) || value == null)
			{
				return Vector3.zero;
			}
			if (value is Vector3)
			{
				return (Vector3)value;
			}
			if (value is Vector2)
			{
				// The cast to Vector3 sets z to 0.
				return (Vector2)value;
			}
			Vector3 vector;
			if (MathUtils.TryParseVector(value.ToString(), out vector))
			{
				return vector;
			}
			// Buildings give their repaired-state arrow as "x,y,z".
			string[] parts = value.ToString().Split(',');
			if (parts.Length == 3 && MathUtils.TryParseVector(parts[0] + "x" + parts[1] + "y" + parts[2] + "z", out vector))
			{
				return vector;
			}
			logger.Warn("Could not read a vector from '{0}' ({1})", key, value);
			return Vector3.zero;
		}

		private static float ReadFloat(Dictionary<string, object> data, string key, float dflt)
		{
			object value;
			if (data == null || !data.TryGetValue(key, out value) || value == null)
			{
				return dflt;
			}
			float result;
			// The invariant culture makes "0.5" parse the same in every locale. Text that cannot
			// be parsed falls back to dflt.
			if (float.TryParse(value.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return dflt;
		}

		private static UIBouncingArrow.FacingDirections ReadFacingDirection(Dictionary<string, object> data)
		{
			object value;
			if (data == null || !data.TryGetValue(ARROW_FACING_DIRECTION_KEY, out value) || value == null)
			{
				return UIBouncingArrow.FacingDirections.S;
			}
			if (value is UIBouncingArrow.FacingDirections)
			{
				return (UIBouncingArrow.FacingDirections)value;
			}
			// S is passed as the fallback, so a missing value and an unreadable name both give S.
			return EnumUtils.StringToEnum(value.ToString(), UIBouncingArrow.FacingDirections.S);
		}
	}
}
