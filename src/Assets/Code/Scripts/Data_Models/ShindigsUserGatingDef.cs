/*
 * Inspector data deciding who may join an event: a minimum player level and, optionally, a quest
 * that must have reached at least a given state. An empty quest id turns off the quest check.
 */
using System;
using UnityEngine;

namespace Kitty.Shindigs.Common.UserGating
{
	[Serializable]
	public class ShindigsUserGatingDef
	{
		[Tooltip("The level for gating by level.")]
		[SerializeField]
		private int level;

		[Tooltip("The quest id for gating by quest.")]
		[SerializeField]
		private string questId = string.Empty;

		[Tooltip("The quest state for gating by quest.\n5 = Rewards Granted\n4 = Completed\n3 = Able To Complete\n2 = In Progress\n1 = Available\n0 = Locked\n")]
		[SerializeField]
		private int questState = 5; //Default = Rewards Granted

		public string QuestId { get { return this.questId; } }

		public int QuestState { get { return this.questState; } }

		public int Level { get { return this.level; } }
	}
}
