using System;
using Core;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Timing
{
	/// <summary>
	/// The game's frame clock: Update is raised every frame (MonoBehaviourProxy's update) with the server time now
	/// (ServerTimestampManager) and the frame's delta time.
	/// </summary>
	public class FrameUpdateProvider : IUpdateProvider, IDisposable
	{
		private EventHandler<UpdateEventArgs> update;
		private MonoBehaviourProxy proxy;

		public DateTime Now
		{
			get { return ServerTimestampManager.Now; }
		}

		public event EventHandler<UpdateEventArgs> Update
		{
			add
			{
				if (update == null)
				{
					proxy = MonoBehaviourProxy.Instance;
					proxy.UpdateEvent += OnFrameUpdate;
				}
				update += value;
			}
			remove
			{
				update -= value;
				if (update == null)
				{
					Unsubscribe();
				}
			}
		}

		public void Dispose()
		{
			update = null;
			Unsubscribe();
		}

		private void Unsubscribe()
		{
			if (proxy != null)
			{
				proxy.UpdateEvent -= OnFrameUpdate;
				proxy = null;
			}
		}

		private void OnFrameUpdate()
		{
			EventHandler<UpdateEventArgs> handler = update;
			if (handler != null)
			{
				handler(this, new UpdateEventArgs { Now = Now, DeltaTime = Time.deltaTime });
			}
		}
	}
}
