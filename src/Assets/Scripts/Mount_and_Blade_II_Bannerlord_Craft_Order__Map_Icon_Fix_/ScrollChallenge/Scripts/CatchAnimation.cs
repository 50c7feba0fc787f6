/*
 * Contract for catch animations: Play shows a catch and reports completion, and Hide conceals it.
 */
using System;
using UnityEngine;

namespace Kitty.ScrollGame
{
	public abstract class CatchAnimation : MonoBehaviour
	{
		public abstract void Hide();

		public abstract void Play(CatchableVO catchableVO, Action onComplete);
	}
}
