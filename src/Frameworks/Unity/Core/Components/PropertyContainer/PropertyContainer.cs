using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using gs.data;
using gs.log;
using Newtonsoft.Json;

namespace Core
{
	/// <summary>
	/// A set of key-value pairs that can be passed to task objects when the task is complete.
	/// Contains helper functions to parse values.
	/// </summary>
	public class PropertyContainer : IEnumerable<PropertyContainer.Property>, IDictionary<string, object>
	{
		/// <summary>
		/// The Property class.
		/// </summary>
		public class Property
		{
			public Property(string key, object value)
			{
				Key = key;
				Value = value;
			}

			public string Key { get; private set; }

			public object Value { get; private set; }

			public override string ToString()
			{
				return "Key:" + Key + " Value:" + Value.ToString();
			}
		}

		/// <summary>
		/// Every mutation must update both maps together so the keys of propertyMap and
		/// propertyCache always match; the indexer, Count and Keys read propertyMap, and
		/// enumeration reads propertyCache.
		/// </summary>
		private Dictionary<string, object> propertyMap = new Dictionary<string, object>();
		private Dictionary<string, Property> propertyCache = new Dictionary<string, Property>();

		public const string LOG_CATEGORY = "Property Container";

		/// <summary>
		/// Tracks whether the next params argument is a key or a value, toggling after each
		/// argument that is accepted.
		/// </summary>
		private bool isKey = true;
		string key;

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public PropertyContainer()
		{
		}

		/// <summary>
		/// Initializes a new instance of the PropertyContainer class.
		/// </summary>
		/// <param name="keyValuePairs">Key value pairs.</param>
		public PropertyContainer(params object[] keyValuePairs)
		{
			int length = keyValuePairs.Length;
			// With an odd count the trailing argument is dropped. For example, 5 arguments give 2
			// pairs and the fifth is ignored.
			if (length % 2 != 0)
			{
				Logster.LogError(LOG_CATEGORY, "Parameter length is invalid.");
				length--;
			}

			for (int i = 0; i < length; i++)
			{
				Add(keyValuePairs[i]);
			}
		}

		private void Add(object src)
		{
			// A non-string in key position is skipped without toggling isKey, so the following
			// argument is tried as the key.
			if (isKey == true && !(src is string))
			{
				Logster.LogError(LOG_CATEGORY, "Please specify a string for key in initializer list");
				return;
			}

			if(isKey == true)
			{
				key = src as string;
			}
			else
			{
				Add(key, src);
			}

			isKey = !isKey;
		}

		/// <summary>
		/// Add the specified property.
		/// </summary>
		/// <param name="property">property.</param>
		public void Add(Property property)
		{
			// Dictionary.Add throws on a duplicate key. propertyMap is written first, so a
			// duplicate throws before the cache is touched.
			propertyMap.Add(property.Key, property.Value);
			// Stores the caller's Property instance as is, which is how Merge shares instances
			// between containers.
			propertyCache.Add(property.Key, property);
		}

		/// <summary>
		/// Add the specified key and value.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void Add(string key, object value)
		{
			propertyMap.Add(key, value);
			propertyCache.Add(key, new Property(key, value));
		}

		/// <summary>
		/// Gets the property corresponding to "key" from propertyCache.
		/// </summary>
		/// <returns>The property.</returns>
		/// <param name="key">The key as string.</param>
		public Property GetProperty(string key)
		{
			Property result;
			// Returns null when the key is absent.
			propertyCache.TryGetValue(key, out result);
			return result;
		}

		/// <summary>
		/// Tries to the get a property corresponding to "key".
		/// </summary>
		/// <returns>true, if the property is found, false otherwise.</returns>
		/// <param name="key">The key as string.</param>
		/// <param name="property">Output.</param>
		public bool TryGetProperty(string key, out Property property)
		{
			return propertyCache.TryGetValue(key, out property);
		}


		/// <summary>
		/// Gets the value corresponding to the specified key.
		/// </summary>
		/// <typeparam name="T">Reference type.</typeparam>
		/// <param name="key">The key as string.</param>
		public T Get<T>(string key)
		{
			// A missing key and a stored null both give default(T). A stored value of another type
			// throws InvalidCastException; a boxed value type unboxes only to its exact type, so a
			// boxed int read as long throws.
			object valueAsObject = this[key];
			if (valueAsObject == null)
			{
				return default(T);
			}

			return (T)valueAsObject;
		}

		/// <summary>
		/// Tries to get the value corresponding to "key".
		/// 
		/// <p>It will return false under any of the following conditions:
		/// <list type="bullet">
		/// <item><description> Key cannot be found in property container.</description></item>
		/// <item><description> Value of key is null.</description></item>
		/// <item><description> Value of key cannot be casted to target type.</description></item>
		/// </list>
		/// </p>
		/// 
		/// <p>It will return true under all other conditions.</p>
		/// </summary>
		/// <returns>true, if get <c>T</c> key, false otherwise. </returns>
		/// <param name="key">The key as string.</param>
		/// <param name="value">Output.</param>
		public bool TryGet<T>(string key, out T value) where T : class
		{
			value = null;
			object p = this[key];
			if (p == null)
			{
				return false;
			}

			// The as-cast yields null on a type mismatch, which is reported as false rather than
			// thrown.
			value = p as T;
			if (value == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Logs the properties.
		/// </summary>
		public void LogProperties()
		{
			Logster.Log(LOG_CATEGORY, "List properties");
			foreach (Property property in propertyCache.Values)
			{
				Logster.Log(LOG_CATEGORY, property.ToString());
			}
		}

		/// <summary>
		/// Convert the PropertyContainer to a string.
		/// THIS PRINTS OUT THE PROPERTYMAP, NOT PROPERTYCACHE.
		/// </summary>
		/// <returns>The string representation.</returns>
		public override string ToString()
		{
			return gs.data.JSON.Stringify(propertyMap, Formatting.None);
		}

		/// <summary>
		/// Get or set the value corresponding to the specified key.
		/// NOTE: The setter overwrites the item in the propertyMap and replaces the cached property
		/// NOTE: The getter returns the value from propertyMap, not propertyCache
		/// </summary>
		/// <param name="key">The key as string.</param>
		public object this[string key]
		{
			get
			{
				// Unlike Dictionary, a missing key returns null instead of throwing, so an absent
				// key and a stored null look the same.
				if (propertyMap.ContainsKey(key) == true)
				{
					return propertyMap[key];
				}

				return null;
			}

			set
			{
				// Adds the key if it is absent and replaces it otherwise, and always creates a
				// fresh Property.
				propertyMap[key] = value;
				propertyCache[key] = new Property(key, value);
			}
		}

		/// <summary>
		/// Add the passed container into the propertyContainer bag.
		/// </summary>
		/// <param name='srcContainer'>
		/// The propertyContainer containing the key-value pairs.
		/// </param>
		/// <param name='overwrite'>
		/// Determines if the incoming values overwrite exisiting values
		/// </param>
		public PropertyContainer Merge(PropertyContainer srcContainer, bool overwrite = true)
		{
			if(srcContainer == null)
			{
				Logster.LogError(LOG_CATEGORY, "The source PropertyContainer is null! The destination container will be returned untouched.");
				return this;
			}

			// Only keys missing from this container are taken when overwrite is false; existing
			// values stay.
			foreach(string key in srcContainer.propertyMap.Keys)
			{
				//does the key already exist?
				if(propertyMap.ContainsKey(key))
				{
					if(overwrite)
					{
						propertyMap[key] = srcContainer.propertyMap[key];
						// Takes the source's Property instance rather than a copy.
						propertyCache[key] = srcContainer.GetProperty(key);
					}
				}
				else
				{
					//add new one
					this.Add(srcContainer.GetProperty(key));
				}
			}

			return this;
		}

		public IEnumerator<Property> GetEnumerator()
		{
			return propertyCache.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return propertyCache.Values.GetEnumerator();
		}

#region IDictionary<string, Object> implementation
		public int Count{
			get{
				return propertyMap.Count;
			}
		}

		public ICollection<string> Keys{
			get{
				return propertyMap.Keys;
			}
		}

		public ICollection<object> Values{
			get{
				return propertyMap.Values;
			}
		}

		public bool IsReadOnly{
			get{
				return false;
			}
		}

		public void Add(KeyValuePair<string, object> item){
			this.Add(item.Key, item.Value);
		}

		public void AddOrUpdate(string key, object value)
		{
			propertyMap[key] = value;
			propertyCache[key] = new Property(key, value);
		}

		public bool Remove(object item)
		{
			foreach(KeyValuePair<string,object> property in propertyMap)
			{
				// Object == compares references, so two separately boxed 5s do not match. Only the
				// first match is removed, and returning at once keeps the map from changing under
				// the running enumerator.
				if(property.Value == item)
				{
					this.Remove(property.Key);
					return true;
				}
			}

			return false;
		}

		public bool Remove(string key){
			bool wasRemoved = propertyMap.Remove(key);
			// Both maps are always cleared of the key; the result is true if either held it.
			wasRemoved = propertyCache.Remove(key) == true || wasRemoved == true;

			return wasRemoved;
		}

		public bool Remove(KeyValuePair<string, object> item){
			// Removes only when the stored value matches by reference, per Contains.
			return this.Contains(item) && this.Remove(item.Key);
		}

		public void Clear(){
			this.propertyMap.Clear();
			this.propertyCache.Clear();
		}

		public bool ContainsKey(string key){
			return this.propertyMap.ContainsKey(key);
		}

		public bool Contains(KeyValuePair<string, object> item){
			return propertyMap.ContainsKey(item.Key) && propertyMap[item.Key] == item.Value;
		}

		public bool TryGetValue(string key, out object value){
			return propertyMap.TryGetValue(key, out value);
		}

		public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex){
			if (array == null)
			{
				throw new ArgumentException("array is null", "array");
			}

			if (arrayIndex < 0)
			{
				throw new ArgumentOutOfRangeException("arrayIndex", (object)arrayIndex, "arrayIndex is less than zero");
			}

			// For example, Count 3, array length 5 and arrayIndex 3 leave 2 slots, so this throws.
			if (propertyMap.Count > array.Length - arrayIndex)
			{
				throw new ArgumentException("The number of elements is greater than the available space from arrayIndex to the end of the destination array");
			}

			foreach (KeyValuePair<string, object> item in this.propertyMap)
			{
				array[arrayIndex++] = item;
			}
		}

		#endregion

		#region IEnumerable<KeyValuePair<string, object>> Members

		IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
		{
			//IMPORTANT: iterate over propertyMap, NOT propertyCache
			//Since the IDictionary interface is funcitonally about propertyMap, the extension methods (eg. ToJson) use
			//the iterator instead of the `Values` or `Keys` collections
			return propertyMap.GetEnumerator();
		}

		#endregion
	}
}
