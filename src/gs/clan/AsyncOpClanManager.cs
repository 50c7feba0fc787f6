using System;
using System.Collections.Generic;
using gs.asyncop;
using gs.data;
using gs.di;
using gs.log;
using gs.persist;

namespace gs.clan
{
    /// <summary>
    /// The ClanManager that works through async ops (see AsyncOpManager). Every request carries the clan's id as
    /// "clanId" (except create and search); every answer that changes a clan carries the whole new clan as "clan".
    ///   clan.current    {}                                   -> {"clan": clan or null}   (at startup, online)
    ///   clan.create     {"name", "data"}                     -> {"clan"}
    ///   clan.search     {"filters", "ordering", "limit", "offset"} -> {"clans": [clan, ...]}
    ///   clan.join       {"clanId", "data"}                   -> {"status": "joined"|"requested", "clan"}
    ///   clan.leave      {"clanId"}                           -> {}
    ///   clan.change     {"clanId", "changes": {field: value}} -> {"clan"}
    ///   clan.updateData {"clanId", "data"}                   -> {"clan"}
    ///   clan.accept / clan.invite / clan.update {"clanId", "playerId", "data"}  -> {"clan"}
    ///   clan.decline / clan.uninvite / clan.kick / clan.unban {"clanId", "playerId"} -> {"clan"}
    ///   clan.promote / clan.demote {"clanId", "playerId", "rank"} -> {"clan"}
    ///   clan.ban        {"clanId", "playerId", "minutes", "data"} -> {"clan"}
    /// A refusal is the server's error map with a ClanError code ("error": ClanError subclass CODE); it reaches the
    /// failure callback as that ClanError. Creating or joining (status "joined") makes the clan the current clan
    /// and raises OnConnect; leaving clears it and raises OnDisconnect.
    /// Offline every operation fails with gs.asyncop.OfflineError and the player has no clan.
    /// </summary>
    public class AsyncOpClanManager : ClanManager, Lifecycle, Persistable
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<AsyncOpClanManager>();

        private readonly AsyncOpManager ops;

        public AsyncOpClanManager(AsyncOpManager ops)
        {
            this.ops = ops;
        }

        public Clan currentClan { get; private set; }

        public event EventHandler<ClanManagerEventArgs> OnConnect;

        public event EventHandler<ClanManagerEventArgs> OnDisconnect;

        public void OnStartup()
        {
            if (!ops.Online)
            {
                return;
            }
            ops.Send("clan.current", null, response =>
            {
                IDictionary<string, object> clanData = Data.Opt<IDictionary<string, object>>(response, "clan", null);
                if (clanData != null)
                {
                    Connect(clanData);
                }
            }, error => logger.Warn("Cannot get the player's clan: {0}", error.Message));
        }

        /// <summary>A clan object from clan data (null for null data): a copy, not the live current clan.</summary>
        public Clan createLocal(IDictionary<string, object> data)
        {
            return data == null ? null : new Clan(this, data);
        }

        public void create(string name, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            create(name, null, success, failure);
        }

        public void create(string name, IDictionary<string, object> data, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Send("clan.create", Data.Obj("name", name, "data", data ?? new Dictionary<string, object>()), null, success, failure);
        }

        public void search(IList<object> filters, IList<object> ordering, int limit, int offset, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            Dictionary<string, object> request = Data.Obj(
                "filters", filters ?? new List<object>(),
                "ordering", ordering ?? new List<object>(),
                "limit", (long)limit,
                "offset", (long)offset);
            ops.Send("clan.search", request, response =>
            {
                List<object> clans = new List<object>();
                try
                {
                    foreach (object clanData in Data.Opt<IList<object>>(response, "clans", new List<object>()))
                    {
                        clans.Add(createLocal(Data.As(clanData)));
                    }
                }
                catch (Exception e)
                {
                    Fail(failure, new APIError("clan.search: bad answer: {0}", e.Message));
                    return;
                }
                if (success != null)
                {
                    success(Data.Obj("clans", clans));
                }
            }, error => Fail(failure, MapError(error)));
        }

        public object persist(string reason)
        {
            return Data.Obj("currentClan", currentClan == null ? null : currentClan.ToMap());
        }

        /// <summary>Sends a clan op for clan (null for create); applies the clan data of the answer before success is called.</summary>
        internal void Send(string op, Dictionary<string, object> request, Clan clan, Action<IDictionary<string, object>> success, Action<APIError> failure)
        {
            ops.Send(op, request, response =>
            {
                try
                {
                    Apply(op, clan, response);
                }
                catch (Exception e)
                {
                    Fail(failure, new APIError("{0}: bad answer: {1}", op, e.Message));
                    return;
                }
                if (success != null)
                {
                    success(response);
                }
            }, error => Fail(failure, MapError(error)));
        }

        private void Apply(string op, Clan clan, IDictionary<string, object> response)
        {
            IDictionary<string, object> clanData = Data.Opt<IDictionary<string, object>>(response, "clan", null);
            switch (op)
            {
                case "clan.create":
                    Connect(clanData);
                    return;
                case "clan.join":
                    if (Data.Opt<string>(response, "status", null) == "joined")
                    {
                        Connect(clanData);
                        return;
                    }
                    break;
                case "clan.leave":
                    Disconnect();
                    return;
            }
            if (clanData == null)
            {
                return;
            }
            string clanId = Data.Get<string>(clanData, "id");
            if (clan != null && clan.id == clanId && clan != currentClan)
            {
                clan.Update(clanData);
            }
            if (currentClan != null && currentClan.id == clanId)
            {
                currentClan.Update(clanData);
            }
        }

        private void Connect(IDictionary<string, object> clanData)
        {
            if (clanData == null)
            {
                throw new APIError("The answer has no clan");
            }
            currentClan = new Clan(this, clanData);
            currentClan.connected = true;
            EventHandler<ClanManagerEventArgs> handler = OnConnect;
            if (handler != null)
            {
                handler(this, new ClanManagerEventArgs(currentClan));
            }
        }

        private void Disconnect()
        {
            Clan left = currentClan;
            if (left == null)
            {
                return;
            }
            left.connected = false;
            currentClan = null;
            EventHandler<ClanManagerEventArgs> handler = OnDisconnect;
            if (handler != null)
            {
                handler(this, new ClanManagerEventArgs(left));
            }
        }

        private static APIError MapError(APIError error)
        {
            AsyncOpError opError = error as AsyncOpError;
            if (opError == null)
            {
                return error;
            }
            return (APIError)ClanError.FromErrorData(opError.ErrorData) ?? opError;
        }

        private static void Fail(Action<APIError> failure, APIError error)
        {
            if (failure != null)
            {
                failure(error);
            }
            else
            {
                logger.Warn("Clan operation failed: {0}", error.Message);
            }
        }
    }
}
