namespace gs.util
{
    /// <summary>Makes the Unity objects the library needs (the one that gives it frame updates).</summary>
    public interface GSGameObjectFactory
    {
        UnityEngine.GameObject Create(string name);
    }
}
