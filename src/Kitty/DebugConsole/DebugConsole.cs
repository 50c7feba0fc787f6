/*
 * A singleton debug console that builds tabbed UI from a JSON resource and keeps a separate
 * key/value property store on disk. Instance creates it lazily from a prefab, keeps it inactive
 * and runs Init. Init reloads saved properties, destroys earlier clones, clones the templates for
 * each configured tab and item, runs tab callbacks, selects the first tab and saves. Items report
 * changed state paths through OnStateChanged. ShowConsole hides the game UI and input, and
 * HideConsole restores them after a delay and forwards the collected paths to the data manager.
 */
using Core;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.Managers;
using Kitty.Misc;
using Kitty.Utils;
using Kitty.DataModel;

namespace Kitty.DebugConsole
{
    public class DebugConsole : MonoBehaviour
    {
        /// <summary>
        /// Raised before the value is stored; bool values arrive as their ToString text ("True" or
        /// "False").
        /// </summary>
        public delegate void PropertyUpdatedHandler(string propertyName, string propertyValue);
        public static event PropertyUpdatedHandler PropertyUpdated;

        /// <summary>
        /// Set by Start if still unset, or by the Instance getter when it creates the console from
        /// the prefab.
        /// </summary>
        private static DebugConsole instance;

        //-UI variables
        [Header("UI Variables")]
        [SerializeField, Tooltip("Default Tab object")] private RectTransform defaultTabItem;
        [SerializeField, Tooltip("Default debug value object")] private RectTransform defaultValueItem;
        [SerializeField, Tooltip("Tab toggle group object")] ToggleGroup toggleGroup;

        //reference for data source
        private JSONObject consolePropertiesJson;
        private List<ConsoleItem> consoleItems = new List<ConsoleItem>();
        private List<TabItem> tabItems = new List<TabItem>();
        /// <summary>
        /// Keyed by tab name, one callback per name; a later registration replaces the earlier one.
        /// </summary>
        private Dictionary<string, Action<string, List<JSONObject>>> tabInitCallbacks = new Dictionary<string, Action<string, List<JSONObject>>>();

        /// <summary>
        /// Appended to Application.persistentDataPath; SaveProperties creates the directory if it
        /// is missing.
        /// </summary>
        public const string PROPERTIES_PATH = "/DebugConsole/ConsoleProperties.json";

        /// <summary>
        /// Paths reported by value editors; cleared at each Init, which ShowConsole calls.
        /// </summary>
        List<string> changedStatePaths = new List<string>();

        void Start()
        {
            // Only the first console to start keeps the slot, and the Instance getter may already
            // have filled it.
            if (instance == null)
            {
                instance = this;
            }
        }

        public void Init()
        {
            changedStatePaths.Clear();
            ObjectIdManager.RegisterObjects(this.transform);

            //load up props value
            consolePropertiesJson = new JSONObject("{}");
            // The store is reset to an empty object first, so with no saved file it starts empty
            // rather than keeping earlier values.
            LoadProperties();

            //hide the template objects
            defaultTabItem.gameObject.SetActive(false);
            defaultValueItem.gameObject.SetActive(false);

            //destroy all instantiated objects
            foreach (TabItem tab in tabItems)
            {
                // The template is skipped so it survives to be cloned again.
                if (tab.gameObject == defaultTabItem.gameObject)
                    continue;

                Destroy(tab.gameObject);
            }

            foreach (ConsoleItem item in consoleItems)
            {
                if (item.gameObject == defaultValueItem.gameObject)
                    continue;

                Destroy(item.gameObject);
            }

            //clear the packages
            consoleItems = new List<ConsoleItem>();
            tabItems = new List<TabItem>();

            //load up in the data
            TextAsset file = Resources.Load<TextAsset>("Data/DebugConsole");
            JSONObject prefs = new JSONObject(file.text);
            // Each tab entry yields a tab even without an "items" list. Such a tab gets no items,
            // and its init callback is not run.
            foreach (JSONObject tabJson in prefs["tabs"].list)
            {
                //create tabs here
                string tabName = JSONUtils.String(tabJson, "name", string.Empty);
                TabItem tabItem = AddTab(tabName);

                JSONObject itemsJson = JSONUtils.Json(tabJson, "items");
                if (itemsJson == null)
                {
                    continue;
                }

                //notify that the tabs have been created and the items have been loaded in
                if (tabInitCallbacks.ContainsKey(tabName))
                {
                    // The callback sees the raw item JSON before any item objects are created.
                    tabInitCallbacks[tabName](tabName, itemsJson.list);
                }

                //pre-create the items
                foreach (JSONObject itemJson in itemsJson.list)
                {
                    AddConsoleItem(tabItem, itemJson);
                }
            }

            if (tabItems.Count > 0)
            {
                // Selecting the first tab shows only its items and hides the rest.
                SelectTab(tabItems[0]);
            }

            // Writes the current store back to disk, creating the file on first run.
            SaveProperties();
        }

        public void RegisterTabInitCallback(string tabName, Action<string, List<JSONObject>> callback)
        {
            if (tabInitCallbacks.ContainsKey(tabName))
            {
                tabInitCallbacks[tabName] = callback;
            }
            else
            {
                tabInitCallbacks.Add(tabName, callback);
            }
        }

        public void OnClose()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clones the tab template under the same parent and names it "Tab-" plus the category. It
        /// is registered with the toggle group, and switch-off is disabled so one tab always stays
        /// selected.
        /// </summary>
        TabItem AddTab(string tabCategory)
        {
            GameObject newTabObj = GameObject.Instantiate(defaultTabItem.gameObject);
            newTabObj.transform.SetParent(defaultTabItem.parent, false);
            newTabObj.name = "Tab-" + tabCategory;
            newTabObj.SetActive(true);
            //set the tab name text
            GameObjectUtils.FindChildComponent<Text>(newTabObj.transform, "NameText").text = tabCategory;

            //register the toggle group
            toggleGroup.RegisterToggle(newTabObj.GetComponent<Toggle>());
            TabItem newTabItem = newTabObj.GetComponent<TabItem>();
            tabItems.Add(newTabItem);
            toggleGroup.allowSwitchOff = false;
            return newTabItem;
        }

        ConsoleItem AddConsoleItem(TabItem tabItem, JSONObject consoleItemJson)
        {
            // All items share the value template's parent; SelectTab decides which ones are
            // visible by owner tab.
            GameObject obj = GameObject.Instantiate(defaultValueItem.gameObject);
            obj.transform.SetParent(defaultValueItem.parent, false);
            obj.gameObject.SetActive(true);
            ConsoleItem newItem = obj.GetComponent<ConsoleItem>();
            newItem.Init(tabItem, consoleItemJson, this.OnStateChanged);
            consoleItems.Add(newItem);

            return newItem;
        }

        private void OnStateChanged(string path)
        {
            changedStatePaths.Add(path);
        }

        public JSONObject AddProperty(string propertyName, string defaultValue)
        {
            // An existing value is never overwritten. Example: AddProperty("x", "a") and then
            // AddProperty("x", "b") leaves "a".
            JSONObject prop = JSONUtils.Json(consolePropertiesJson, propertyName);
            if (prop != null)
                return prop;
            return JSONUtils.Set(consolePropertiesJson, propertyName, defaultValue);
        }

        public JSONObject AddProperty(string propertyName, bool defaultValue)
        {
            JSONObject prop = JSONUtils.Json(consolePropertiesJson, propertyName);
            if (prop != null)
                return prop;
            return JSONUtils.Set(consolePropertiesJson, propertyName, defaultValue);
        }

        //set
        public JSONObject SetConsoleProperty(string propertyName, string propertyValue)
        {
            // Each set notifies listeners, stores the value and rewrites the whole property file.
            if (PropertyUpdated != null)
            {
                PropertyUpdated(propertyName, propertyValue);
            }
            JSONObject setter = JSONUtils.Set(consolePropertiesJson, propertyName, propertyValue);
            SaveProperties();
            return setter;
        }

        public JSONObject SetConsoleProperty(string propertyName, bool propertyValue)
        {
            if (PropertyUpdated != null)
            {
                PropertyUpdated(propertyName, propertyValue.ToString());
            }
            JSONObject setter = JSONUtils.Set(consolePropertiesJson, propertyName, propertyValue);
            SaveProperties();
            return setter;
        }

        //get
        public string GetPropertyValue(string propertyName)
        {
            // A missing property yields an empty string; the typed getters below return the given
            // default instead.
            string value = JSONUtils.String(consolePropertiesJson, propertyName, string.Empty);
            return value;
        }

        public bool GetConsoleBool(string propertyName, bool defaultValue)
        {
            bool value = JSONUtils.Boolean(consolePropertiesJson, propertyName, defaultValue);
            return value;
        }

        public float GetConsoleFloat(string propertyName, float defaultValue)
        {
            float value = JSONUtils.Float(consolePropertiesJson, propertyName, defaultValue);
            return value;
        }

        public int GetConsoleInt(string propertyName, int defaultValue)
        {
            int value = JSONUtils.Integer(consolePropertiesJson, propertyName, defaultValue);
            return value;
        }

        //writes the current property settings to json
        public void SaveProperties()
        {
            string path = Application.persistentDataPath + PROPERTIES_PATH;
            string directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string propertiesJson = consolePropertiesJson.ToString();
            // The file is written only when serialization produces non-empty text.
            if (!string.IsNullOrEmpty(propertiesJson))
            {
                File.WriteAllText(path, consolePropertiesJson.ToString());
            }
        }

        //reads the props from the prefs file
        public void LoadProperties()
        {
            string path = Application.persistentDataPath + PROPERTIES_PATH;
            if (!File.Exists(path))
            {
                //file doesnt exist, nothing to load
                return;
            }

            string propertiesJson = File.ReadAllText(path);
            consolePropertiesJson = new JSONObject(propertiesJson);
        }

        public void ResetProperties()
        {
            string path = Application.persistentDataPath + PROPERTIES_PATH;
            // The file is overwritten with an empty object before Init, and Init reloads from it,
            // so the in-memory values are cleared too.
            File.WriteAllText(path, "{}");
            Init();
        }

        //Selets the tab given
        //deselects the other tabs
        public void SelectTab(TabItem selectedItem)
        {
            // Each item is shown only when owned by the selected tab, and every item's editor is
            // reset, including hidden ones.
            toggleGroup.NotifyToggleOn(selectedItem.GetComponent<Toggle>());
            foreach (ConsoleItem item in consoleItems)
            {
                item.gameObject.SetActive(item.Owner == selectedItem);
                item.BaseValueEditor.Reset();
            }
        }

        public void ShowConsole()
        {
            // The game UI root and input are turned off before the console is shown and rebuilt.
            KittyGameStateController.Instance.UIRootTransform.gameObject.SetActive(false);
            InputManager.Instance.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
            Init();
        }

        public void HideConsole()
        {
            this.gameObject.SetActive(false);
            // The UI root and input come back after 0.1 seconds, while the console hides at once.
            DelayedCallController.DelayCall(0.1f, () =>
                {
                    KittyGameStateController.Instance.UIRootTransform.gameObject.SetActive(true);
                    InputManager.Instance.gameObject.SetActive(true);
                }, false);

            // Collected paths are passed to the data manager at the end of the frame, and only
            // when at least one was reported.
            if (changedStatePaths.Count > 0)
            {
                DelayedCallController.WaitForEndOfFrame(() => 
                                  {
                                      KittyDataManager.OnStateChangeForced(changedStatePaths);
                                  });
            }
        }

        public static DebugConsole Instance
        {
            get
            {
                // Created on first access from the Debug/DebugConsole prefab and kept inactive
                // until ShowConsole activates it.
                if (instance == null)
                {
                    GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Debug/DebugConsole"));
                    instance = obj.GetComponent<DebugConsole>();
                    obj.SetActive(false);
                    instance.Init();
                }
                return instance;
            }
        }
    }
}
