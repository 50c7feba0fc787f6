using UnityEngine;

namespace Core
{
  /// <summary>
  /// The visualization for a state in a visual state machine.
  /// </summary>
  public class BaseGameStateContainer : MonoBehaviour
  {
    /// <summary>
    /// BaseGameState sets this on load and on reuse from the cache. DispatchEvent does nothing
    /// until then.
    /// </summary>
    protected GameStateController controller;

    /// <summary>
    /// Called to reset the UI state in preparation for activation.
    /// </summary>
    public virtual void Reset()
    {
    }

    /// <summary>
    /// Called on entering the state, after Reset ran when loading finished. Reset above also
    /// matches Unity's editor message of that name, so the editor calls it when the component is
    /// added or reset.
    /// </summary>
    public virtual void Begin()
    {
    }

    public virtual void OnUpdate( float elapsed )
    {
    }

    /// <summary>
    /// BaseGameState calls this just before destroying the GameObject. Cached containers are not
    /// disposed on exit.
    /// </summary>
    public virtual void Dispose()
    {
    }

    public virtual void OnStateMachineEvent( string e, PropertyContainer data )
    {
    }

    public void DispatchEvent( string e, PropertyContainer data = null )
    {
      if( controller != null )
      {
        controller.DispatchEvent( e, data );
      }
    }

    #region Accessors

    public GameStateController Controller
    {
      get { return this.controller; }
      set { this.controller = value; }
    }

    #endregion
  }
}
