/*
 * Keeps saved per-shindig state and mirrors each registered controller model into it. Registering
 * subscribes to the model's changes and copies its state under its id at once; every later change
 * copies it again. GetModelData prefers a registered model's live state over the saved copy.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Kitty.DataModel;
using gs.data;

namespace Kitty.Shindigs
{
	public class ShindigsModel : BaseModel, IDisposable
	{
		private readonly IDictionary<string,BaseModel> registeredModels = new Dictionary<string, BaseModel>();
		/// <summary>
		/// Reverse lookup so the change handler can find the id from the sending model.
		/// </summary>
		private readonly IDictionary<BaseModel, string> modelIds = new Dictionary<BaseModel, string>();

		public ShindigsModel(IDictionary<string, object> data)
		{
			stateData = data ?? (Dictionary<string, object>)gs.data.Data.Obj();
		}

		public void Dispose()
		{
			this.stateData = null;
			foreach(var model in this.registeredModels.Values) {
				model.ModelChanged -= this.OnRegisteredModelChanged;
			}
			this.registeredModels.Clear();
			this.modelIds.Clear();
		}

		public IDictionary<string, object> GetModelData(string id)
		{
			BaseModel model;
			return registeredModels.TryGetValue(id, out model) ? model.State :
				this.stateData.Opt<IDictionary<string, object>>(id, (Dictionary<string, object>)gs.data.Data.Obj());
		}

		/// <summary>
		/// Replacing a model unsubscribes the old one. Passing null only unregisters.
		/// </summary>
		public void RegisterModel(string id, BaseModel model)
		{
			BaseModel existing;
			if(registeredModels.TryGetValue(id, out existing)) {
				existing.ModelChanged -= this.OnRegisteredModelChanged;
				registeredModels.Remove(id);
			}
			if(model != null) {
				model.ModelChanged += this.OnRegisteredModelChanged;
				registeredModels[id] = model;
				modelIds[model] = id;
				OnRegisteredModelChanged(model, EventArgs.Empty);
			}
		}

		public void UnregisterModel(string id)
		{
			RegisterModel(id, null);
		}

		private void OnRegisteredModelChanged(object sender, EventArgs e)
		{
			var model = sender as BaseModel;
			string id;
			if(model != null && modelIds.TryGetValue(model, out id)) {
				// The predicate passed here is true when the model's state has no keys.
				this.SetStateProperty(id, model.State, x => !x.Any());
			}
		}
	}
}
