using UnityEngine;

namespace Core
{
	/// <summary>
	/// Keeps track of elapsed time using Unity's fixed time.
	/// </summary>
	public class UnityTimer : MonoBehaviour
	{
		/// <summary>
		/// Times come from Time.fixedTime even though the check runs in Update.
		/// </summary>
		private float _startTime;
		private float _pauseTime;
		private float _interval;
		/// <summary>
		/// The value -1 means repeat forever. Otherwise the event fires RepeatCount + 1 times. For
		/// example, 2 fires at counts 1, 0 and -1, then stops.
		/// </summary>
		private int _repeatCount;
		private bool _active;

		/// <summary>
		/// Delegate for the TimerElapsed event.
		/// </summary>
		public delegate void UnityTimerDelegate();

		/// <summary>
		/// Occurs when the interval has elapsed.
		/// </summary>
		public event UnityTimerDelegate TimerElapsed;

		/// <summary>
		/// Starts the timer. If the timer is already started, the time is reset.
		/// </summary>
		public void Start()
		{
			// Unity also calls a MonoBehaviour's Start once on its own, so the timer begins
			// running on its first enabled frame.
			_startTime = Time.fixedTime;
			_active = true;
		}

		/// <summary>
		/// Pauses the timer.
		/// </summary>
		public void Pause()
		{
			_pauseTime = Time.fixedTime;
			_active = false;
		}

		/// <summary>
		/// Unpauses the timer.
		/// </summary>
		public void Unpause()
		{
			// Shifts the start by the paused duration. For example, start 8, paused at 10 and
			// resumed at 13 gives start 11, so 2 seconds still count as elapsed.
			_startTime += (Time.fixedTime - _pauseTime);

			_active = true;
		}

		/// <summary>
		/// Updates the timer system and sends out time notifications as needed
		/// </summary>
		private void Update()
		{
			// if the timer is running
			if (_active)
			{
				// there's been a TimerElapsedInterval
				if (Time.fixedTime - _startTime > _interval )
				{
					// and we're either infinite-repeating or there are repeats left
					if (_repeatCount == -1 || --_repeatCount != -1)
						_startTime = Time.fixedTime; // reset for the next interval
					else
					{
						_repeatCount = 0; // no repeats left; keep the count finite
						_active = false; // inidicate this goes inactive next frame, if after the last repeat
					}

					// The event fires after the state update, so a handler sees Active already
					// false on the final tick.
					if (TimerElapsed != null) // and send out a notice if we should
						TimerElapsed();
				}
			}
		}

		/// <summary>
		/// Clear all timer listeners
		/// </summary>
		public void ClearListeners()
		{
			// Removes every subscriber, including ones added by other objects.
			TimerElapsed = null;
		}
		
		/// <summary>
		/// Gets or Sets how often the timer will fire
		/// </summary>
		public int RepeatCount
		{
			get { return _repeatCount; }
			set { _repeatCount = value; }
		}

		/// <summary>
		/// Gets or Sets end point of the interval in seconds
		/// </summary>
		public float Interval
		{
			get { return _interval; }
			set { _interval = value; }
		}

		/// <summary>
		/// Status of the timer - active or not
		/// </summary>
		public bool Active
		{
			get { return _active; }
		}
	}
}
