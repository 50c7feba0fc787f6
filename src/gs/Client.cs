using System;
using System.Collections.Generic;

namespace gs
{
    /// <summary>The API of a started library (GS.Api): the game's configuration, the player's state and their events.</summary>
    public interface Client
    {
        /// <summary>The game's configuration (the descriptor's "config0" offline).</summary>
        IDictionary<string, object> Config { get; }

        /// <summary>The player's state; the game changes it in place with gs.data.Data.</summary>
        IDictionary<string, object> State { get; }

        /// <summary>This installation's id, made once and kept in the device's store.</summary>
        string ClientId { get; }

        /// <summary>The player's social network id; null until set. Setting it is kept in the store and announced with OnStateChange.</summary>
        string SocialId { get; set; }

        /// <summary>The CRM: the events (messages, sales, badges) waiting for the triggers the game fires.</summary>
        gs.crm.CRMClient CRM { get; }

        /// <summary>The player's clan and the clan operations (see gs.clan.AsyncOpClanManager).</summary>
        gs.clan.ClanManager ClanManager { get; }

        /// <summary>The clan chat (see gs.chat.DefaultChatManager).</summary>
        gs.chat.ChatManager ChatManager { get; }

        /// <summary>The player's quests (see gs.quest.DefaultQuestManager).</summary>
        gs.quest.QuestManager QuestManager { get; }

        /// <summary>Who the player is on the game server (see gs.identity.IdentityManager).</summary>
        gs.identity.IdentityManager IdentityManager { get; }

        /// <summary>The player's inbox on the server (see gs.inbox.Inbox).</summary>
        gs.inbox.Inbox inbox { get; }

        /// <summary>
        /// Sends the async op name with request (a map, or null) to the game server. Exactly one of onResponse (the
        /// response map, maybe null) and onError is called, on a later frame update. Offline the error is a
        /// gs.asyncop.OfflineError; a refusal by the server is a gs.asyncop.AsyncOpError carrying the server's error
        /// map; no answer in time is a gs.asyncop.AsyncOpTimeoutError (see gs.asyncop.AsyncOpManager).
        /// </summary>
        void SendAsyncOp(string name, IDictionary<string, object> request, Action<IDictionary<string, object>> onResponse, Action<APIError> onError);

        /// <summary>A sync point: the state may have changed; save it (and send it, online).</summary>
        void Update();

        /// <summary>The state was loaded or replaced.</summary>
        event EventHandler OnStateChange;

        /// <summary>Raised with StateExceptionArgs when the state cannot be kept in step.</summary>
        event EventHandler OnStateException;

        /// <summary>The server asked for the whole state.</summary>
        event EventHandler OnStateFullUpdateRequested;

        /// <summary>Raised with ConfigurationEventArgs when the configuration changed.</summary>
        event EventHandler OnConfigChange;

        /// <summary>The device's storage could not take a write.</summary>
        event EventHandler OnStorageLow;
    }
}
