/*
 * Holds one slot per configured shindig id, with its definition, its loaded controller and the
 * handle of the loaded asset. LoadController returns a finished task wrapping the cached
 * controller when there is one; otherwise it returns a new load task for the entry's asset, and
 * that task fills the slot when it completes. UnloadController disposes and clears both. Unknown
 * ids throw in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;

namespace Kitty.Shindigs
{
	public class ShindigControllerStore : IDisposable
	{
		private readonly IDictionary<string, Entry> entries;

		public ShindigControllerStore(IDictionary<string, ShindigsDef.Entry> defs)
		{
			this.entries = defs.ToDictionary(
				kvp => kvp.Key,
				kvp => new Entry() { Def = kvp.Value }
			);
		}

		public void Dispose()
		{
			foreach(var entry in this.entries.Values) {
				entry.LoadHandle.SafeDispose();
			}
			this.entries.Clear();
		}

		/// <summary>
		/// True only while a controller is loaded; false for unknown ids and for ids not loaded yet
		/// or already unloaded.
		/// </summary>
		public bool TryGetController(string id, out IShindigController controller)
		{
			controller = null;
			Entry entry;
			if(this.entries.TryGetValue(id, out entry)) {
				controller = entry.Controller;
			}
			return controller != null;
		}

		public ILoadShindigControllerTask LoadController(string id)
		{
			Entry entry;
			if(this.entries.TryGetValue(id, out entry)) {
				if (entry.Controller != null) {
					return new CachedLoadTask(entry.Controller, entry.LoadHandle);
				}
				var task = new ManagedControllerLoadTask(entry.Def.AssetId);
				task.TaskCompleted += _=>this.UpdateEntry(id, task.Controller, task.LoadHandle);
				return task;
			}
			else {
				throw new KeyNotFoundException("id");
			}
		}

		public void UnloadController(string id)
		{
			Entry entry;
			if(this.entries.TryGetValue(id, out entry)) {
				entry.Controller.SafeDispose();
				entry.LoadHandle.SafeDispose();
				entry.Controller = null;
				entry.LoadHandle = null;
			}
			else {
				throw new KeyNotFoundException("id");
			}
		}

		private void UpdateEntry(string id, IShindigController controller, IDisposable loadHandle)
		{
			Entry entry;
			if(this.entries.TryGetValue(id, out entry)) {
				entry.Controller = controller;
				entry.LoadHandle = loadHandle;
			}
		}

		private class Entry
		{
			public ShindigsDef.Entry Def { get; set; }
			public IShindigController Controller { get; set; }
			public IDisposable LoadHandle { get; set; }
		}

		/// <summary>
		/// A task that is already finished and carries the cached controller, so callers handle
		/// cached and fresh loads the same way.
		/// </summary>
		private class CachedLoadTask : AutoCompleteTask, ILoadShindigControllerTask
		{
			public CachedLoadTask(IShindigController controller, IDisposable loadHandle)
			{
				this.Controller = controller;
				this.LoadHandle = loadHandle;
			}

			public IShindigController Controller { get; private set; }
			public IDisposable LoadHandle { get; private set; }
		}
	}

}
