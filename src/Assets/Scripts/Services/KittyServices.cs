/*
 * Static access point for the game's service managers, filled by an async init. Init returns an
 * InitTask whose StartTask builds a DefaultInjector from the config, stores the resolved managers
 * in the static properties, then runs each IInitializable service's Init task as one group. Reset
 * clears the properties and disposes the injector.
 */
using System.Collections.Generic;
using System.Linq;
using gs.di;
using Core.AsyncTasks;

namespace Kitty.Services {
	public static class KittyServices {
		private static gs.di.DefaultInjector injector;
		
		public static Kitty.Ads.IAdManager Ads { get; private set; }
		public static Kitty.GameServices.IGameServicesManager GameServices { get; private set; }
		public static Kitty.Shindigs.IShindigsManager Shindigs { get; private set; }
		public static Kitty.Orders.IOrderProvider Orders { get; private set; }
		public static Kitty.Command.IGlobalCommandManager GlobalCommands { get; private set; }

		public static IAsyncTask Init(IDictionary<string, object> injectorConfig) {
			return new InitTask(injectorConfig);
		}

		public static void Reset() {
			Ads = null;
			GameServices = null;
			Shindigs = null;
			Orders = null;

			if(injector != null) {
				injector.Dispose();
				injector = null;
			}
		}

		private class InitTask : AsyncTask {
			private readonly IDictionary<string, object> injectorConfig;

			public InitTask(IDictionary<string, object> injectorConfig) : base(null) {
				this.injectorConfig = injectorConfig;
			}

			/// <summary>
			/// Nothing happens until StartTask; the properties are set before the group starts, so
			/// they are readable while services still initialize.
			/// </summary>
			public override void StartTask() {		
				injector = new DefaultInjector(injectorConfig);

				Ads = injector.GetService<Kitty.Ads.IAdManager>();
				GameServices = injector.GetService<Kitty.GameServices.IGameServicesManager>();
				Shindigs = injector.GetService<Kitty.Shindigs.IShindigsManager>();
				Orders = injector.GetService<Kitty.Orders.IOrderProvider>();
				GlobalCommands = injector.GetService<Kitty.Command.IGlobalCommandManager>();

				IEnumerable<IAsyncTask> initTasks = injector.IterateServices<IInitializable>().Select(x => x.Init());
				AsyncTaskGroup group = new AsyncTaskGroup(initTasks);
				group.StartTask(_ => {
					Complete();
				}, _ => {
					// The group's error is copied onto this task before Error, so callers of Init
					// see the failing cause.
					AsyncTaskError = group.AsyncTaskError;
					Error();
				});
			}
		}
	}
}
