/*
 * Runs its callback for the first matching event of a type and then unsubscribes itself from the
 * global dispatcher; Create builds and subscribes it in one call, while the constructor alone
 * subscribes nothing.
 */
using System;

namespace Core
{
  public class OneOffEventSubscriber : IEventHandler
  {
    private Action<string, object> callback;
    private Func<object, bool> eventDataMatcher;

    public OneOffEventSubscriber(Action<string, object> callback, Func<object, bool> eventDataMatcher=null)
    {
      this.callback = callback;
      this.eventDataMatcher = eventDataMatcher;
    }

    public static OneOffEventSubscriber Create(string eventType, Action<string, object> callback, Func<object,bool> eventDataMatcher=null)
    {
      var handler = new OneOffEventSubscriber(callback, eventDataMatcher);
      GlobalEventDispatcher.Subscribe(eventType, handler);
      return handler;
    }

    public void HandleEvent(string eventType, object eventData)
    {
      // A null matcher accepts any data; events that fail the matcher leave the subscription in
      // place.
      if (this.eventDataMatcher == null || this.eventDataMatcher(eventData))
      {
        this.callback(eventType, eventData);
        GlobalEventDispatcher.Unsubscribe(eventType, this);
      }
    }

  }
}
