using System.Collections.Generic;
using UnityEngine;
using Core.AssetManager;

namespace Core
{
  /// <summary>
  /// A GameState is the underlying logic for a prefab which acts as as a state in a state machine.
  /// Defines behavior for states of a visual state machine
  /// </summary>
  public class BaseGameState
  {
    protected PropertyContainer stateData;
    protected GameStateDef stateDef;
    protected PropertyContainer lastStateData;
    protected bool suspended;

    protected GameStateController controller;
    protected BaseGameStateContainer container;
    protected AssetLoadProxy containerAssetLoadProxy;
    protected AssetLoadProxy extraAssetLoadProxy;

    /// <summary>
    /// Counts pending load steps. TryCompleteLoad decrements it and fires OnLoaded once it reaches
    /// zero or below.
    /// </summary>
    private int loadCount;

    public void SetData( GameStateController controller, GameStateDef stateDef, PropertyContainer stateData, PropertyContainer lastStateData )
    {
      this.controller = controller;
      this.StateDef = stateDef;
      this.stateData = stateData;
      this.lastStateData = lastStateData;
    }

    public virtual void OnInit()
    {
      DispatchEvent( "state_initialized" );
    }

    /// <summary>
    /// Start to load the assets for this state, then fire the state loaded event when finished.
    /// </summary>
    public virtual void OnLoad()
    {
      var assets = this.AssetKeysToLoad;
      // One count is held for OnLoad itself and released by the final TryCompleteLoad, so OnLoaded
      // cannot fire while later steps are still being counted. With a fresh container and extra
      // assets the count reaches 3: the container load drops it to 2, the final call to 1, and the
      // asset callback to 0, which fires OnLoaded.
      ++loadCount;
      if( assets.Count > 0 )
      {
        ++loadCount;
      }

      // Load our container if we have one
      if( stateDef != null && !string.IsNullOrEmpty( stateDef.AssetKey ) )
      {
        // A cached container needs no load and takes no count. It is removed from the cache so
        // only one state holds it at a time.
        if (cachedContainers.TryGetValue(stateDef.AssetKey, out this.container))
        {
          // Use a cached container
          cachedContainers.Remove(stateDef.AssetKey);
          this.container.Controller = this.controller;
          this.container.gameObject.SetActive(true); // re-enable it since we disabled it when we last exited
        }
        else
        {
          ++loadCount;
          SyncAssetLoadResult loadResult = AssetManager.AssetManager.Instance.LoadAssetSync( stateDef.AssetKey );
          if( loadResult.Success )
          {
            this.containerAssetLoadProxy = loadResult.AssetLoadProxy;
            OnContainerLoaded();
          }
          else
          {
            Debug.LogError( string.Format( "GameState Container load failure (id {0}): {1}", stateDef.AssetKey ?? "null", loadResult.AssetLoadError.Message ) );
            // On failure the count is released here, so OnLoaded still fires, with container left
            // null by TryGetValue.
            --loadCount;
          }
        }
      }

      // Load our other assets as we needed
      if( assets.Count > 0 )
      {
        this.extraAssetLoadProxy = AssetManager.AssetManager.Instance.LoadAssetsAsync( assets, OnExtraAssetsLoaded, null, true );
      }
      TryCompleteLoad();
    }

    public virtual bool HandleBackButton()
    {
      return false;
    }

    protected void OnContainerLoaded()
    {
      var go = AssetManager.AssetManager.Instance.Instantiate<GameObject>( stateDef.AssetKey );
      this.container = go.GetComponent<BaseGameStateContainer>();
      this.container.Controller = this.controller;

      // Add container to proper parent...
      if( stateDef.AnchorPath != null )
      {
        // If the anchor is not found, the instance keeps the parent Instantiate gave it. SetParent
        // with false keeps its local position values under the new parent.
        var parent = GameObject.Find( stateDef.AnchorPath );
        if( parent != null )
        {
          go.transform.SetParent( parent.transform, false );
        }
      }
      TryCompleteLoad();
    }

    protected void OnExtraAssetsLoaded( AssetLoadProxy assetLoadProxy )
    {
      TryCompleteLoad();
    }

    private void TryCompleteLoad()
    {
      if( --loadCount <= 0 )
      {
        OnLoaded();
      }
    }

    public virtual void ResetContainer()
    {
      if( this.container != null )
      {
        this.container.Reset();
      }
    }

    /// <summary>
    /// Perform actions necessary upon entering the state. The state should be loaded before
    /// this method will be called.
    /// </summary>
    public virtual void OnEnter()
    {
      if( this.container != null )
      {
        this.container.Begin();
      }
    }

    public virtual void OnUpdate( float elapsed )
    {
      if( this.container != null )
      {
        this.container.OnUpdate( elapsed );
      }
    }

    /// <summary>
    /// Request a signal that this state is ready to resume. This is a convenience method in the
    /// event that the data necessary for the resume isn't available immediately upon this state being
    /// suspended. This will result in an eventual OnResume call when dispatched...
    /// </summary>
    public virtual void OnPrepareResume()
    {
      // The default reports readiness at once. Override it to wait for data and call
      // OnPreparedToResume later.
      OnPreparedToResume();
    }

    public virtual void OnResume()
    {
      this.suspended = false;
    }

    public virtual void OnExit()
    {
      if( this.container != null )
      {
        // Cached containers are only deactivated. Their asset proxy stays loaded, and
        // Dictionary.Add throws if a container for the same AssetKey is already cached.
        if (this.stateDef.CachePrefab)
        {
          this.container.gameObject.SetActive (false);
          cachedContainers.Add(this.stateDef.AssetKey, this.container);
        }
        else
        {
          // The order is dispose, then destroy the instance, then unload its asset.
          this.container.Dispose ();
          GameObject.Destroy (this.container.gameObject);

          if (this.containerAssetLoadProxy != null)
          {
            AssetManager.AssetManager.Instance.UnloadAssets (this.containerAssetLoadProxy.LoadId);
            this.containerAssetLoadProxy = null;
          }
        }
      }

      if( this.extraAssetLoadProxy != null )
      {
        AssetManager.AssetManager.Instance.UnloadAssets( this.extraAssetLoadProxy.LoadId );
        this.extraAssetLoadProxy = null;
      }
    }

    /// <summary>
    /// Called when the state is no longer the active state. Another state was pushed on top of this.
    /// </summary>
    public virtual void OnSuspend()
    {
      this.suspended = true;
    }

    public void DispatchEvent( string e, PropertyContainer data = null )
    {
      // Events are dropped without notice while no controller is set.
      if( controller != null )
      {
        controller.DispatchEvent( e, data );
      }
    }

    public virtual void OnStateMachineEvent( string e, PropertyContainer data )
    {
    }

    /// <summary>
    /// Called once the container and all other assets of this state have loaded.
    /// </summary>
    protected virtual void OnLoaded()
    {
      // The container is reset before state_loaded is dispatched. A null container is skipped.
      ResetContainer();

      DispatchEvent( "state_loaded" );
    }

    protected virtual void OnPreparedToResume()
    {
      DispatchEvent( "state_prepared_to_resume" );
    }

    protected virtual void OnComplete()
    {
      DispatchEvent( "state_complete" );
    }

    #region Accessors

    public PropertyContainer StateData
    {
      get { return this.stateData; }
      set { this.stateData = value; }
    }

    public PropertyContainer LastStateData
    {
      get { return this.lastStateData; }
      set { this.lastStateData = value; }
    }

    public bool IsSuspended
    {
      get { return this.suspended; }
    }

    public BaseGameStateContainer Container
    {
      get { return this.container; }
      set { container = value; }
    }

    public GameStateDef StateDef
    {
      get { return this.stateDef; }
      set { stateDef = value; }
    }

    /// <summary>
    /// Override this to request extra assets. The default empty list means no async load and no
    /// extra count. OnLoad reads the list once.
    /// </summary>
    public virtual List<string> AssetKeysToLoad
    {
      get
      {
        return new List<string>();
      }
    }

    /// <summary>
    /// The cache is static, so it is shared by all states and outlives any single state, keyed by
    /// AssetKey.
    /// </summary>
    private static Dictionary<string, BaseGameStateContainer> cachedContainers = new Dictionary<string, BaseGameStateContainer>();

    public GameStateController Controller
    {
      get { return this.controller; }
      set { this.controller = value; }
    }
    #endregion
  }
}
