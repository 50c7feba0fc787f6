using gs;
using gs.log;
using Kitty.Managers;

namespace Kitty.DataModel
{
	/// <summary>
	/// This represents the SubQuest instance (as in, a part of a bigger quest, which is the actual EpicQuest).
	/// This model defines an individual SubQuest.
	/// </summary>
	public class SubQuestModel
	{
		private SubQuestDef subQuestDef;
		private SubQuestDef unlockReqSubQuestDef;

		/// <summary>
		/// These are used only by the SubQuestChainModel, which is represented by a doubly-linked list.
		/// </summary>
		private SubQuestModel prev;
		private SubQuestModel next;

		public SubQuestModel(SubQuestDef subQuestDef)
		{
			this.subQuestDef = subQuestDef;
			// Resolved once at construction, so later changes to the def's requirements are not
			// seen. A null def throws here.
			unlockReqSubQuestDef = GetUnlockReqSubQuestDef(subQuestDef);
		}

		/// <summary>
		/// Gets the unlock quest requirement.
		/// </summary>
		private SubQuestDef GetUnlockReqSubQuestDef(SubQuestDef def)
		{
			var list = def.UnlockRequirement.RequirementQuestIds;
			if (list == null || list.Count == 0)
			{
				// Returns null after logging. SubQuestChainModel then uses this null as the
				// predecessor def.
				logger.Error("SubQuestDef with id '{0}' has no unlock quest requirement!", def.Id);
				return null;
			}

			// NOTE: we only consider one requirement quest.
			string reqId = list[0];
			// Only the first requirement id is used. Any others are ignored, with a warning.
			if ( list.Count > 1)
			{
				logger.Warn("SubQuestDef with id '{0}' has more than one unlock quest requirement.", def.Id);
			}

			SubQuestDef reqQuest = KittyQuestManager.GetQuestDef<SubQuestDef>(reqId);
			return reqQuest;
		}

		/// <summary>
		/// Returns the sub quest definition.
		/// </summary>
		public SubQuestDef Def
		{
			get { return subQuestDef; }
		}

		/// <summary>
		/// Returns the sub quest definition that is required to unlock this sub quest.
		/// </summary>
		public SubQuestDef UnlockReqSubQuestDef
		{
			get { return unlockReqSubQuestDef; }
		}

		/// <summary>
		/// Set only while SubQuestChainModel builds the chain. Root has no Prev and the end has no
		/// Next.
		/// </summary>
		public SubQuestModel Prev {
			get { return prev; }
			set { prev = value; }
		}
		
		public SubQuestModel Next {
			get { return next; }
			set { next = value; }
		}

		public int CurrentState
		{
			// Read live from the manager on every access.
			get { return KittyQuestManager.GetQuestState(Def.Id); }
		}

		public override string ToString()
		{
			return string.Format("{0}", Def.Id);
		}

		private static Logger logger = LoggerFactory.GetLogger<SubQuestModel>();
		
	}
}
