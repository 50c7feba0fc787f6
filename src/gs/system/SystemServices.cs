using System;
using gs.util;

namespace gs.system
{
    /// <summary>
    /// The library's link to the host app: each frame's update, from the updater object made with the
    /// GSGameObjectFactory, and the moments when the app goes to the background or quits. Without a factory
    /// (a host with no Unity scene) there are no frame updates; the owner can call Update and Pause itself.
    /// </summary>
    public class SystemServices : IDisposable
    {
        private UnityEngine.GameObject updater;

        /// <summary>Each frame, with the milliseconds since the previous one.</summary>
        public event Action<long> OnUpdate;

        /// <summary>The app goes to the background or quits: the moment to save.</summary>
        public event Action OnPause;

        public SystemServices(GSGameObjectFactory factory = null)
        {
            if (factory != null)
            {
                updater = factory.Create("GS");
                if (updater != null)
                {
                    updater.AddComponent<GSUpdater>().Init(this);
                }
            }
        }

        public void Update(float deltaSeconds)
        {
            Action<long> handler = OnUpdate;
            if (handler != null)
            {
                handler((long)Math.Round(deltaSeconds * 1000.0));
            }
        }

        public void Pause()
        {
            Action handler = OnPause;
            if (handler != null)
            {
                handler();
            }
        }

        public void Dispose()
        {
            OnUpdate = null;
            OnPause = null;
            if (updater != null)
            {
                UnityEngine.Object.Destroy(updater);
                updater = null;
            }
        }
    }
}
