namespace gs.di
{
    /// <summary>A service that DefaultInjector starts: OnStartup runs once, right after the service is built.</summary>
    public interface Lifecycle
    {
        void OnStartup();
    }
}
