/*
 * Relays Unity's frame update, with Time.deltaTime in seconds, and the pause and quit messages to
 * the SystemServices given by Init; before Init every message is dropped.
 */
using gs.system;

namespace gs.util
{
    /// <summary>The component that passes Unity's frame updates and pause/quit messages to SystemServices.</summary>
    public class GSUpdater : UnityEngine.MonoBehaviour
    {
        private SystemServices sys;

        public void Init(SystemServices sys)
        {
            this.sys = sys;
        }

        void Update()
        {
            if (sys != null)
            {
                sys.Update(UnityEngine.Time.deltaTime);
            }
        }

        void OnApplicationPause(bool paused)
        {
            // Resuming, with paused false, raises nothing.
            if (paused && sys != null)
            {
                sys.Pause();
            }
        }

        void OnApplicationQuit()
        {
            if (sys != null)
            {
                sys.Pause();
            }
        }
    }
}
