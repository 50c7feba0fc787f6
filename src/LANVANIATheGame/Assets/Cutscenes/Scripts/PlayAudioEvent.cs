/*
 * Cutscene event that, when triggered, asks AudioManager to play the serialized audio id with the
 * serialized playback type, whichever actor fires it.
 */
using UnityEngine;

using CinemaDirector;
using Kitty.Managers;

namespace Kitty.Cutscenes
{
    [CutsceneItem("LANVANIA", "Play Audio", CutsceneItemGenre.ActorItem)]
    public class PlayAudioEvent : CinemaActorEvent
    {
        [SerializeField]
        AudioManager.PlaybackType playbackType;
        [SerializeField]
        string audioId;

        public override void Trigger(GameObject Actor)
        {
			AudioManager.PlayType(playbackType, audioId);
        }
    }
}
