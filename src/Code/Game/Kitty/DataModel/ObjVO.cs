/*
 * Base for value objects backed by a string-keyed data map, raising ModelChanged after property
 * writes. The overload with an omit condition deletes the path instead of storing the value, and
 * raises the event only if something was removed.
 */
using System;
using System.Collections.Generic;

namespace Kitty.DataModel.Models {
    public class ObjVO : IModelChangeable {
        /// <summary>
        /// Starting with an empty handler lets DispatchModelChanged invoke the event without a null
        /// check.
        /// </summary>
        public event EventHandler ModelChanged = (sender, args) => { };

        public ObjVO(IDictionary<string, object> data) {
            Data = data ?? gs.data.Data.Obj();
        }

        public IDictionary<string, object> Data { get; private set; }

        protected void SetProperty<T>(string path, T value) {
            gs.data.Data.Set(Data, path, value);
            DispatchModelChanged();
        }

        protected void SetProperty<T>(string path, T value, Func<T, bool> omitCondition) {
            if (omitCondition(value)) {
                if (gs.data.Data.Has(Data, path)) {
                    gs.data.Data.Del(Data, path);
                    DispatchModelChanged();
                }
            } else {
                SetProperty(path, value);
            }
        }

        protected void DispatchModelChanged() {
            ModelChanged(this, EventArgs.Empty);
        }
    }
}
