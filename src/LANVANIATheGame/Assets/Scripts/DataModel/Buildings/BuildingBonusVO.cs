/*
 * View object for one building's bonus state, keyed by building id. The building and its primary
 * character are looked up lazily through BuildingManager and CharacterManager and then cached.
 * Changing the id clears both caches. The remaining properties call BuildingBonusManager on every
 * read with the current id.
 */
using Core;
using Kitty.Characters;
using Kitty.Managers;
using Kitty.GameStates.World.Buildings;

namespace Kitty.DataModel
{
    public class BuildingBonusVO
    {
        private string buildingId;
        private BaseBuilding building;
        private CharacterDef character;

        public BuildingBonusVO(string buildingId)
        {
            this.buildingId = buildingId;
        }

        public BuildingBonusVO(BaseBuilding building)
        {
            Building = building;
        }

        public string BuildingId
        {
            get { return buildingId; }
            set
            {
                // The caches are cleared only when the id actually changes, so assigning the same
                // id keeps the resolved building and character.
                if (buildingId != value)
                {
                    buildingId = value;
                    building = null;
                    character = null;
                }
            }
        }

        public BaseBuilding Building
        {
            get
            {
                // A null result is not remembered, so the lookup repeats on each read until a
                // building is found.
                if (building == null && buildingId != null)
                {
                    building = BuildingManager.GetBuilding(buildingId);
                }
                return building;
            }
            set
            {
                building = value;
                // Keeps buildingId in step with the assigned building and clears the character so
                // it is looked up again for the new building.
                buildingId = building == null ? null : building.Id;
                Character = null;
            }
        }

        public CharacterDef Character
        {
            get
            {
                if (character == null && buildingId != null)
                {
                    character = CharacterManager.GetPrimaryCharacterDefAtBuilding(buildingId);
                }
                return character;
            }
            set { character = value; }
        }

        public BuildingBonusReqVO NextBonusReqVO
        {
            get { return BuildingBonusManager.FindNextBuildingBonusReqVO(buildingId); }
        }

        public BuildingBonusCurveEntryDef NextBonusDef
        {
            get { return BuildingBonusManager.FindNextBuildingBonusDef(buildingId); }
        }

        public BuildingBonusTypeDef NextBonusTypeDef
        {
            get { return BuildingBonusManager.FindNextBuildingBonusTypeDef(buildingId); }
        }

        public bool HasBonuses
        {
            get { return BuildingBonusManager.BuildingHasBonus(buildingId); }
        }

        public bool CanAffordNextBonus
        {
            get { return BuildingBonusManager.CanAffordNextBuildingBonus(buildingId); }
        }
    }
}
