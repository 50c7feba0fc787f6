namespace gs.util
{
    /// <summary>GSGameObjectFactory for a Unity scene: a new root GameObject.</summary>
    public class UnityGameObjectFactory : GSGameObjectFactory
    {
        public UnityEngine.GameObject Create(string name)
        {
            return new UnityEngine.GameObject(name);
        }
    }
}
