/*
 * Shows a menu with an instruction and an icon for one building definition, and runs a
 * caller-supplied callback whenever the menu hides. Init must run before Show, because Show reads
 * the stored definition to build a localization key and to set the icon asset.
 */
using Kitty.DataModel.Buildings;
using Kitty.UI;
using Kitty.Utils;
using TMPro;

using System;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class EditRepeatableBuildingUI : BaseMenu, IDisposable
    {
        public const string ASSET_ID = "EditRepeatableBuildingUI";

        private const string INSTRUCTION_LOC_KEY_FORMAT = "edit-instruction-building-type-{0}";
        
        [SerializeField] private TextMeshPro instructionLabel;

        [SerializeField] private UIAsyncTexture buildingIcon;
        
        private BuildingDef buildingDef;

        private Action onClosedCallback;
        
        /// <summary>
        /// The base menu gets a null callback. The closed callback is kept here and fired from Hide
        /// instead.
        /// </summary>
        public void Init(Action onClosedCallback, BuildingDef buildingDef)
        {
            base.Init(null);
            
            this.onClosedCallback = onClosedCallback;
            this.buildingDef = buildingDef;
        }

        public override void Show()
        {
            base.Show();

            // The building type is inserted into the key pattern. For example, a type that formats
            // as 3 looks up edit-instruction-building-type-3.
            string instructionLocKey = string.Format(INSTRUCTION_LOC_KEY_FORMAT, buildingDef.BuildingType);
            instructionLabel.text = LocalizationUtils.Get(instructionLocKey);
            
            buildingIcon.TextureAssetId = buildingDef.IconAssetId;
        }

        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);

            if (onClosedCallback != null)
            {
                onClosedCallback();
            }
        }
    }
}
