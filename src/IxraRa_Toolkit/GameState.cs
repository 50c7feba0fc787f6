/*
 * Serializable definition of one state in the game state machine: its name, state class, container
 * asset, anchor path, caching flag, outgoing transitions and expected parameters. After Unity
 * deserializes the public fields, a lookup from target state name to transition is rebuilt. The
 * add and remove methods edit the arrays by building a new array each time rather than resizing in
 * place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
  [Serializable]
  public class GameStateDef : ISerializationCallbackReceiver
  {
    public string Name;
    public string StateClassName;
    public bool CachePrefab;
    public string AssetKey;
    public string AnchorPath;
    public GameStateTransitionDef[] Transitions;
    public GameStateExpectedParameterDef[] ExpectedParameters;

    /// <summary>
    /// Filled only in OnAfterDeserialize; AddTransition and RemoveTransition change only the array,
    /// so GetTransition sees their edits after the next deserialization.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, GameStateTransitionDef> transitionMap = new Dictionary<string, GameStateTransitionDef>();

    public GameStateDef()
    {
    }

    /// <summary>
    /// Starts with empty arrays so the add and remove methods can copy from them; the parameterless
    /// constructor leaves them unset.
    /// </summary>
    public GameStateDef( string name, string stateClassName, string assetKey, string anchorPath, bool cachePrefab )
    {
      this.Name = name;
      this.StateClassName = stateClassName;
      this.AssetKey = assetKey;
      this.AnchorPath = anchorPath;
      this.CachePrefab = cachePrefab;
      this.Transitions = new GameStateTransitionDef[0];
      this.ExpectedParameters = new GameStateExpectedParameterDef[0];
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
      transitionMap.Clear(); // Do this in case this node's data is hot-deserialized.
      if( this.Transitions != null )
      {
        for( int cntr = 0; cntr < this.Transitions.Length; ++cntr )
        {
          // Dictionary.Add throws ArgumentException if two transitions share a StateName.
          transitionMap.Add( this.Transitions[cntr].StateName, this.Transitions[cntr] );
        }
      }
    }

    public GameStateTransitionDef GetTransition( string stateName )
    {
      GameStateTransitionDef transition;
      // An unknown state name yields null rather than throwing.
      if( !transitionMap.TryGetValue( stateName, out transition ) )
      {
        return null;
      }
      return transition;
    }

    public void AddTransition( string stateName, string transitionName )
    {
      GameStateTransitionDef[] newArray = new GameStateTransitionDef[this.Transitions.Length + 1];
      Array.Copy( this.Transitions, newArray, this.Transitions.Length );
      newArray[newArray.Length - 1] = new GameStateTransitionDef( stateName, transitionName );
      this.Transitions = newArray;
    }

    /// <summary>
    /// Only the first transition to stateName is removed. For Transitions [A, B, C] and stateName
    /// B, removeIndex is 1; C at index 2 is written to 2 - skip = 1, giving [A, C].
    /// </summary>
    public void RemoveTransition( string stateName )
    {
      int removeIndex = -1;
      for( int cntr = 0; cntr < this.Transitions.Length; ++cntr )
      {
        if( this.Transitions[cntr].StateName == stateName )
        {
          removeIndex = cntr;
          break;
        }
      }
      if( removeIndex == -1 )
      {
        return;
      }
      GameStateTransitionDef[] newArray = new GameStateTransitionDef[this.Transitions.Length - 1];
      var skip = 0;
      for( int cntr = 0; cntr < this.Transitions.Length; ++cntr )
      {
        if( cntr == removeIndex )
        {
          ++skip;
          continue;
        }
        newArray[cntr - skip] = this.Transitions[cntr];
      }
      this.Transitions = newArray;
    }

    public void AddExpectedParam( string key, GameStateExpectedParameterDef.ParameterDataTypes type, bool required, string defaultValue )
    {
      GameStateExpectedParameterDef[] newArray = new GameStateExpectedParameterDef[ExpectedParameters.Length + 1];
      Array.Copy( this.ExpectedParameters, newArray, this.ExpectedParameters.Length );
      newArray[newArray.Length - 1] = new GameStateExpectedParameterDef( key, type, required, defaultValue );
      this.ExpectedParameters = newArray;
    }

    /// <summary>
    /// Removes only the first expected parameter whose Key matches, using the same copy-and-skip
    /// pattern; no match leaves the array unchanged.
    /// </summary>
    public void RemoveRequiredParam( string key )
    {
      int removeIndex = -1;
      for( int cntr = 0; cntr < this.ExpectedParameters.Length; ++cntr )
      {
        if( this.ExpectedParameters[cntr].Key == key )
        {
          removeIndex = cntr;
          break;
        }
      }
      if( removeIndex == -1 )
      {
        return;
      }
      GameStateExpectedParameterDef[] newArray = new GameStateExpectedParameterDef[this.ExpectedParameters.Length - 1];
      var skip = 0;
      for( int cntr = 0; cntr < this.ExpectedParameters.Length; ++cntr )
      {
        if( cntr == removeIndex )
        {
          ++skip;
          continue;
        }
        newArray[cntr - skip] = this.ExpectedParameters[cntr];
      }
      this.ExpectedParameters = newArray;
    }
  }

}
