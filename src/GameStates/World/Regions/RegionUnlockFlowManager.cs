/*
 * Owns the on-screen pieces of the region unlock flow: a parameters asset, a sign and an "owl"
 * character. The sign and character start at the given position raised by HeightOffset. MoveTo
 * starts an OwlFlight that carries the sign and character to a new position, which is raised by
 * the same offset, and passes the given context to it. While a flight exists, Busy is true and
 * Affordable goes to the flight instead of the sign. The flight's Completed event clears it, and
 * Dispose tears down the flight, the character and the sign in that order.
 */
using UnityEngine;

namespace Kitty.GameStates.World.Regions {
    public class RegionUnlockFlowManager : System.IDisposable {
        private const string PARAMS_ASSET_ID = "RegionUnlockFlowParameters";
        private const string SIGN_ASSET_ID = "RegionSign";
        private const string CHARACTER_ID = "owl";

        /// <summary>
        /// Lists the two asset ids that the constructor instantiates.
        /// </summary>
        public static readonly string[] ASSETS_LOADED_ON_START = new string[] { PARAMS_ASSET_ID, SIGN_ASSET_ID };

        private RegionUnlockFlowParameters flowParams;
        private RegionSign sign;
        private Character character;
        private OwlFlight currentFlight;

        public RegionUnlockFlowManager(Vector3 startingPosition) {
            flowParams = Core.AssetManager.AssetManager.Instance.Instantiate<RegionUnlockFlowParameters>(PARAMS_ASSET_ID);
            startingPosition.y += flowParams.HeightOffset;

            sign = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(SIGN_ASSET_ID).GetComponent<RegionSign>();
            sign.transform.position = startingPosition;

            character = Kitty.Characters.CharacterManager.CreateCharacter(CHARACTER_ID, null);
            character.transform.position = startingPosition;
        }

        public bool Busy {
            get { return currentFlight != null; }
        }

        /// <summary>
        /// Write-only: it goes to the running flight while there is one, and otherwise straight to
        /// the sign.
        /// </summary>
        public bool Affordable {
            set {
                if (currentFlight != null) {
                    currentFlight.Affordable = value;
                }
                else {
                    sign.Affordable = value;
                }
            }
        }

        public float DebrisInstantiationDelay {
            // Returns 0 when the parameters asset is null.
            get { return flowParams != null ? flowParams.DebrisInstantiationDelay : 0f; }
        }

        public void Dispose() {
            if (currentFlight != null) {
                currentFlight.Dispose();
                currentFlight = null;
            }
            if (character != null) {
                character.Dispose();
                Object.Destroy(character.gameObject);
                character = null;
            }
            if (sign != null) {
                Object.Destroy(sign.gameObject);
                sign = null;
            }
        }

        /// <summary>
        /// The same HeightOffset as in the constructor is added, so the sign and character keep a
        /// constant height above each target. The Completed handler nulls currentFlight, which
        /// makes Busy false again.
        /// </summary>
        public void MoveTo(Vector3 newPosition, Kitty.DataModel.IContext context) {
            newPosition.y += flowParams.HeightOffset;
            currentFlight = new OwlFlight(flowParams.FlightParameters, sign, character, newPosition, context);
            currentFlight.Completed += (sender, args) => currentFlight = null;
            currentFlight.Start();
        }
    }
}
