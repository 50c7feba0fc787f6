/*
 * Holds character definitions for a shindig, read from JSON config. Each entry's dictionary
 * supplies a character id, a marker id and an initial state. ShindigsCharactersDef builds one
 * definition for each list element and stores them in a serialized array.
 */
using System.Collections.Generic;
using gs.data;
using UnityEngine;

namespace Kitty.Shindigs.Common.Characters
{
  [System.Serializable]
  public class ShindigsCharacterDef
  {
    const string CHARACTER_ID_KEY = "characterid";
    const string MARKER_ID_KEY = "markerid";
    const string INITIAL_STATE_KEY = "initialstate";

    [SerializeField] private string characterId;
    public string CharacterId { get { return characterId; } }

    [SerializeField] private string markerId;
    public string MarkerId { get { return markerId; } }

    [SerializeField] private string initialState;
    public string InitialState { get { return initialState; } }

    public ShindigsCharacterDef() { }

    public ShindigsCharacterDef(Dictionary<string, object> config)
    {
      characterId = gs.data.Data.Get<string>(config, CHARACTER_ID_KEY);
      markerId = gs.data.Data.Get<string>(config, MARKER_ID_KEY);
      initialState = gs.data.Data.Get<string>(config, INITIAL_STATE_KEY);
    }
  }

  public class ShindigsCharactersDef : ScriptableObject
  {
    [SerializeField] ShindigsCharacterDef[] charactersDefs;

    public void InitFromJson(List<object> data)
    {
      // A null list produces an empty array rather than leaving the array unset.
      List<object> charactersData = data ?? gs.data.Data.Arr();
      charactersDefs = new ShindigsCharacterDef[charactersData.Count];
      for (int i = 0; i < charactersData.Count; i++)
      {
        // An element that is not a string-keyed dictionary is passed on as null.
        charactersDefs[i] = new ShindigsCharacterDef(charactersData[i] as Dictionary<string, object>);
      }
    }

    public ShindigsCharacterDef[] CharacterDefs { get { return charactersDefs; } }
  }
}
