/*
 * Debug console commands that inspect and change the player's clan through GS.Api.ClanManager and
 * its current clan. Inputs come from console properties: clan-input-value for an id, name or enum
 * name, clan-input-data for a JSON object, plus clan-rank-input and clan-duration-input. Commands
 * that act on the current clan first call CheckCurrentClan, and the Do*ClanFunc helpers bundle
 * that check with input reading and the shared callbacks. Successful results are logged as
 * single-line JSON through LogApiResult, and errors go to Debug.LogException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;
using gs.clan;
using gs.data;
using gs.persist;
using Kitty.Services;
using Kitty.Social.Clans;
using Kitty.Social.Clans.Ops;

namespace Kitty.DebugConsole {
	public static class ClanDebugConsoleMethods {
		[DebugConsoleMethod("dump-clan-info")]
		public static void DumpClanInfo() {
			// The manager is dumped only if it implements Persistable; its persist("dump") output
			// is serialized to one JSON line.
			Persistable clanManagerPersistable = GS.Api.ClanManager as Persistable;
			if(clanManagerPersistable != null) {
				UnityEngine.Debug.Log(JSON.Stringify(clanManagerPersistable.persist("dump"), Newtonsoft.Json.Formatting.None));
			} else {
				UnityEngine.Debug.LogError("Clan manager is not Persistable");
			}
		}
		
		[DebugConsoleMethod("leave-clan")]
		public static void LeaveClan() {
			// Throws APIError before clan.leave when the player has no clan, so a null currentClan
			// is never dereferenced here.
			CheckCurrentClan();
			Clan clan = GS.Api.ClanManager.currentClan;
			clan.leave(LogApiResult, UnityEngine.Debug.LogException);
		}

		[DebugConsoleMethod("create-new-clan")]
		public static void CreateNewClan() {
			string clanDataInputWhat = DebugConsole.Instance.GetPropertyValue("clan-input-data");
			// The raw property text is tested rather than parsed, so an empty data field selects
			// the overload without data instead of parsing an empty string.
			if(!String.IsNullOrEmpty(clanDataInputWhat)) {
				var clanValueInputWho = GetClanValueInput();
				IDictionary<string, object> dataWhatInput = GetClanDataInput();
				GS.Api.ClanManager.create(clanValueInputWho, dataWhatInput, LogApiResult, UnityEngine.Debug.LogException);
			} else {
				var clanValueInputWho = GetClanValueInput();
				GS.Api.ClanManager.create(clanValueInputWho, LogApiResult, UnityEngine.Debug.LogException);
			}
		}

		[DebugConsoleMethod("search-clans")]
		public static void SearchClans() {
			IDictionary<string, object> criteria = GetClanDataInput();
			var clanManager = GS.Api.ClanManager;
			// Each criterion is looked up by key in the parsed JSON, with a default given as the
			// third argument; limit and offset are read as long and then cast to int.
			IList<object> filters = Data.Opt<IList<object>>(criteria, "filters", new string[0]);
			IList<object> ordering = Data.Opt<IList<object>>(criteria, "ordering", new string[0]);
			int limit = (int)Data.Opt<long>(criteria, "limit", 10);
			int offset = (int)Data.Opt<long>(criteria, "offset", 0);
			clanManager.search(filters, ordering, limit, offset, LogApiResult, UnityEngine.Debug.LogException);
		}

		[DebugConsoleMethod("join-clan-with-id")]
		public static void JoinClanWithId() {
			var clanId = GetClanValueInput();
			var search = new SearchClanOp(clanId);
			search.TaskCompleted += _s => {
				// FirstOrDefault gives the default value when the search found nothing, and the
				// join is attempted only if the proxy holds a clan; otherwise nothing is logged.
				var proxy = ClientClanManager.GetClanProxy(search.FoundClanIds.FirstOrDefault());
				var clan = proxy.Clan;
				if(clan != null) {
					// The join is sent with a new Data.Obj() dictionary, and its handlers read the
					// op's SuccessResponse or ErrorResponse.
					var join = new JoinClanOp(clan, (Dictionary<string, object>)Data.Obj()); 
					join.TaskCompleted += _j => {
						LogApiResult(join.SuccessResponse);
					};
					join.TaskError += _j => {
						UnityEngine.Debug.LogException(join.ErrorResponse);
					};
					join.StartTask();
				}
			};
			search.TaskError += _j => {
				UnityEngine.Debug.LogException(search.ErrorResponse);
			};
			// Both handlers are attached before StartTask, in case the search finishes
			// synchronously.
			search.StartTask();
		}

		[DebugConsoleMethod("set-clan-name")]
		public static void SetClanName() {
			// The setter is wrapped in a lambda so currentClan is read only after
			// CheckCurrentClan; binding the method group directly would touch a null clan before
			// the check could throw its APIError.
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.setName); // curried bullshit
		}

		[DebugConsoleMethod("set-clan-image")]
		public static void SetClanImage() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.setImage); // curried bullshit
		}

		[DebugConsoleMethod("set-clan-motto")]
		public static void SetClanMotto() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.setMotto); // curried bullshit
		}

		[DebugConsoleMethod("set-clan-description")]
		public static void SetClanDescription() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.setDescription); // curried bullshit
		}

		[DebugConsoleMethod("set-clan-language")]
		public static void SetClanLanguage() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.setLanguage); // curried bullshit
		}

		[DebugConsoleMethod("set-clan-country")]
		public static void SetClanCountry() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.setCountry); // curried bullshit
		}

		[DebugConsoleMethod("set-clan-region")]
		public static void SetClanRegion() {
			// The Region is parsed from clan-input-value by exact enum name through GetEnumInput.
			DoEnumClanFunc<Region>(() => GS.Api.ClanManager.currentClan.setRegion); // curried bullshit
		}

		[DebugConsoleMethod("set-clan-join-permission")]
		public static void SetClanJoinPermission() {
			DoEnumClanFunc<JoinPermission>(() => GS.Api.ClanManager.currentClan.setJoinPermission); // curried bullshit
		}

		[DebugConsoleMethod("set-clan-data")]
		public static void SetClanData() {
			CheckCurrentClan();
			Clan clan = GS.Api.ClanManager.currentClan;
			IDictionary<string, object> data = GetClanDataInput();
			clan.updateData(data, LogApiResult, UnityEngine.Debug.LogException);
		}

		[DebugConsoleMethod("batch-clan-change")]
		public static void BatchClanChange() {
			CheckCurrentClan();
			Clan clan = GS.Api.ClanManager.currentClan;
			IDictionary<string, object> data = GetClanDataInput();
			clan.change(data, LogApiResult, UnityEngine.Debug.LogException);
		}

		[DebugConsoleMethod("accept-clan-player")]
		public static void AcceptClanPlayer() {
			DoStringDataClanFunc(() => GS.Api.ClanManager.currentClan.accept); // curried bullshit
		}

		[DebugConsoleMethod("decline-clan-player")]
		public static void DeclineClanPlayer() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.decline); // curried bullshit
		}

		[DebugConsoleMethod("invite-clan-player")]
		public static void InviteClanPlayer() {
			DoStringDataClanFunc(() => GS.Api.ClanManager.currentClan.invite); // curried bullshit
		}

		[DebugConsoleMethod("uninvite-clan-player")]
		public static void UninviteClanPlayer() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.uninvite); // curried bullshit
		}

		[DebugConsoleMethod("promote-clan-player")]
		public static void PromoteClanPlayer() {
			DoStringEnumClanFunc<Rank>(() => GS.Api.ClanManager.currentClan.promote); // curried bullshit
		}

		[DebugConsoleMethod("demote-clan-player")]
		public static void DemoteClanPlayer() {
			DoStringEnumClanFunc<Rank>(() => GS.Api.ClanManager.currentClan.demote); // curried bullshit
		}

		[DebugConsoleMethod("kick-clan-player")]
		public static void KickClanPlayer() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.kick); // curried more bullshit
		}

		[DebugConsoleMethod("update-clan-player")]
		public static void UpdateClanPlayer() {
			DoStringDataClanFunc(() => GS.Api.ClanManager.currentClan.update); // curried bullshit
		}

		[DebugConsoleMethod("ban-clan-player")]
		public static void BanClanPlayer() {
			CheckCurrentClan();
			// long.Parse throws a FormatException on empty or non-numeric text before any request
			// is sent; ban also reads clan-input-data, so that property must hold a JSON object.
			var minutes = long.Parse(DebugConsole.Instance.GetPropertyValue("clan-duration-input"));
			GS.Api.ClanManager.currentClan.ban(GetClanValueInput(), minutes, GetClanDataInput(), LogApiResult, UnityEngine.Debug.LogException);
		}

		[DebugConsoleMethod("unban-clan-player")]
		public static void UnbanClanPlayer() {
			DoStringClanFunc(() => GS.Api.ClanManager.currentClan.unban); // curried bullshit
		}

		/// <summary>
		/// The exception propagates out of the console command itself; it is not routed to the
		/// error callback.
		/// </summary>
		private static void CheckCurrentClan() {
			if(GS.Api.ClanManager.currentClan == null) {
				throw new APIError("Player is not in a clan.");
			}
		}

		/// <summary>
		/// func is invoked only after the check, and the clan method it returns gets the value
		/// input and the shared log callbacks.
		/// </summary>
		private static void DoStringClanFunc(Func<Action<string, Action<IDictionary<string, object>>, Action<APIError>>> func) {
			CheckCurrentClan();
			func()(GetClanValueInput(), LogApiResult, UnityEngine.Debug.LogException);
		}

		private static void DoEnumClanFunc<T>(Func<Action<T, Action<IDictionary<string, object>>, Action<APIError>>> func) {
			CheckCurrentClan();
			func()(GetEnumInput<T>(), LogApiResult, UnityEngine.Debug.LogException);
		}

		private static void DoStringDataClanFunc(Func<Action<string, IDictionary<string, object>, Action<IDictionary<string, object>>, Action<APIError>>> func) {
			CheckCurrentClan();
			func()(GetClanValueInput(), GetClanDataInput(), LogApiResult, UnityEngine.Debug.LogException);
		}

		private static void DoStringEnumClanFunc<T>(Func<Action<string, T, Action<IDictionary<string, object>>, Action<APIError>>> func) {
			CheckCurrentClan();
			// The Rank name comes from clan-rank-input, because clan-input-value already carries
			// the string argument.
			func()(GetClanValueInput(), GetEnumInput<T>(DebugConsole.Instance.GetPropertyValue("clan-rank-input")), LogApiResult, UnityEngine.Debug.LogException);
		}

		/// <summary>
		/// Serializes any result, including the response dictionaries, to one line of JSON for the
		/// Unity log.
		/// </summary>
		private static void LogApiResult(object result) {
			UnityEngine.Debug.Log(JSON.Stringify(result, Newtonsoft.Json.Formatting.None));
		}

		private static string GetClanValueInput() {
			return DebugConsole.Instance.GetPropertyValue("clan-input-value");
		}

		private static IDictionary<string, object> GetClanDataInput() {
			// Parsed afresh on each call, so every command using it needs a JSON object in
			// clan-input-data.
			return JSON.Parse<IDictionary<string, object>>(DebugConsole.Instance.GetPropertyValue("clan-input-data"));
		}

		private static T GetEnumInput<T>() {
			return GetEnumInput<T>(GetClanValueInput());
		}

		/// <summary>
		/// Validation is an exact, case-sensitive match against Enum.GetNames, so Enum.Parse never
		/// sees numeric strings or wrong-case names; input "xyz" throws an APIError listing each
		/// accepted name on its own line.
		/// </summary>
		private static T GetEnumInput<T>(string enumValue) {
			var names = Enum.GetNames(typeof(T));
			if(names.All(x => x != enumValue)) {
				throw new APIError(enumValue + " is not a valid value; accepted values:\n" + string.Join("\n", names));
			}
			return (T)Enum.Parse(typeof(T), enumValue);
		}
	}
}
