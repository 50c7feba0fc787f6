namespace Core
{
	/// <summary>
	/// Receives the events it subscribed to on the GlobalEventDispatcher.
	/// </summary>
	public interface IEventHandler
	{
		void HandleEvent(string eventType, object eventData);
	}
}
