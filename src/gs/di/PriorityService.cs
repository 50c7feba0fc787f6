namespace gs.di
{
    /// <summary>Marks a service that DefaultInjector.StartAll builds and starts before the others.</summary>
    public interface PriorityService
    {
    }
}
