/*
 * Wraps one character's node of the world state. The getters read the "state" and "marker" keys
 * through BaseModel. The setters write the keys back and then raise the matching change event, so
 * listeners read the new value.
 */
using System;
using System.Collections.Generic;
using Kitty.DataModel;

namespace Kitty.Characters
{
    /// <summary>
    /// A character of the world: its id and its node of the world's "characters" state ("state", the animator
    /// state it shows, and "marker", the marker it stands at).
    /// </summary>
    public class CharacterModel : BaseModel
    {
        private const string STATE_KEY = "state";
        private const string MARKER_KEY = "marker";

        public event EventHandler CharacterStateChanged;
        public event EventHandler MarkerIdChanged;

        public CharacterModel(string id, IDictionary<string, object> state)
        {
            CharacterId = id;
            // The dictionary is stored as given, so writes go into the caller's state node.
            stateData = state;
        }

        public string CharacterId { get; private set; }

        public string CharacterState
        {
            get
            {
                string value;
                TryGetStateProperty(STATE_KEY, out value, true);
                return value;
            }
            set
            {
                SetStateProperty(STATE_KEY, value);
                // The event fires on every set, even when the value did not change.
                if (CharacterStateChanged != null)
                {
                    CharacterStateChanged(this, EventArgs.Empty);
                }
            }
        }

        public string MarkerId
        {
            get
            {
                string value;
                TryGetStateProperty(MARKER_KEY, out value, true);
                return value;
            }
            set
            {
                SetStateProperty(MARKER_KEY, value);
                if (MarkerIdChanged != null)
                {
                    MarkerIdChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
