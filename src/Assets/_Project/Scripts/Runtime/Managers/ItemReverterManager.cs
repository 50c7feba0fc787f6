/*
 * Keeps a running tally of coins, XP and goods granted to the player under the "revertitems" path
 * of KittyDataManager.State, and can undo them in one pass. The Add methods lazily create the
 * tally dictionary and sum each delta into it. RevertItems reads the tally back from State and
 * applies the opposite change to currency, XP and inventory. It then deletes the path and resets
 * the static dictionary so the next Add starts a new tally.
 */
using System.Collections.Generic;
using Core;
using gs.data;
using Kitty.DataModel;

namespace Kitty.Managers
{
    public class ItemReverterManager
    {
        #region Constants
        public const string STATE_PATH = "revertitems";
        public const string GOODS_ITEM_PATH = "goods";
        public const string XP_ITEM_PATH = "xp";
        public const string COIN_ITEM_PATH = "coins";
        #endregion

        #region Member Fields
        /// <summary>
        /// The same dictionary that CreateStateData places in State; null until the first Add call
        /// and again after RevertItems.
        /// </summary>
        private static Dictionary<string, object> stateData;
        #endregion

        #region Methods
        public static void AddXpItem( int xp )
        {
            if( xp == 0 )
                return;

            if( stateData == null )
                CreateStateData();

            // Deltas accumulate: AddXpItem(10) then AddXpItem(5) stores 15.
            int current = gs.data.Data.Opt<int>( stateData, XP_ITEM_PATH, 0 );
            current += xp;
            stateData.Set<int>( XP_ITEM_PATH, current );
        }

        public static void AddCoinItem( int coins )
        {
            if( coins == 0 )
                return;

            if( stateData == null )
                CreateStateData();

            int current = gs.data.Data.Opt<int>( stateData, COIN_ITEM_PATH, 0 );
            current += coins;
            stateData.Set<int>( COIN_ITEM_PATH, current );
        }

        public static void AddGoodItem( string goodId, int goodsQuantity )
        {
            if( string.IsNullOrEmpty(goodId) )
                return;

            if( stateData == null )
                CreateStateData();

            // Goods are nested per id, e.g. goodId "wheat" is stored at "goods.wheat"; unlike
            // coins and XP, a zero quantity is still written.
            string path = string.Format( "{0}.{1}", GOODS_ITEM_PATH, goodId );

            int current = gs.data.Data.Opt<int>( stateData, path, 0 );
            current += goodsQuantity;
            stateData.Set<int>( path, current );
        }

        public static void RevertItems()
        {
            if( !KittyDataManager.State.Has(STATE_PATH) )
                return;

            stateData = KittyDataManager.State.Get<Dictionary<string, object>>( STATE_PATH );

            // COINS
            int coins = stateData.Opt<int>( COIN_ITEM_PATH, 0 );
            // The sign decides the direction: a stored 50 consumes 50 soft currency, a stored -20
            // adds 20 back, and 0 does nothing.
            if( coins > 0 )
            {
                var ctxt = PlayerModel.Instance.CurrencyConsume( "soft", coins, null );
                if( ctxt != null )
                    ctxt.Apply();
            }
            else if( coins < 0 )
            {
                var ctxt = PlayerModel.Instance.CurrencyAdd( "soft", -coins, "soft" );
                if( ctxt != null )
                    ctxt.Apply();
            }

            // XP
            int xp = stateData.Opt<int>( XP_ITEM_PATH, 0 );
            // Only a positive XP tally is reverted; zero or negative values leave XP unchanged.
            if( xp > 0 )
            {
                var ctxt = PlayerModel.Instance.AddXp( -xp );
                if( ctxt != null )
                    ctxt.Apply();
            }

            // GOODS
            var goodsDic = GSUtils.OptDictionary<long>( stateData, GOODS_ITEM_PATH, System.Convert.ToInt64 );
            if( goodsDic != null )
            {
			    foreach( KeyValuePair<string, long> p in goodsDic )
                {
				    // Same sign rule as coins: positive quantities are removed from inventory and
				    // negative ones are added back.
				    if( p.Value > 0 )
                    {
                        InventoryManager.RemoveInventoryItem( p.Key, p.Value );
				    }
                    else if( p.Value < 0 )
                    {
                        var ctxt = InventoryManager.AddInventoryItem( p.Key, -p.Value );
                        if( ctxt != null )
                            ctxt.Apply();
                    }
                }
            }

            // Clear state
            KittyDataManager.State.Del( STATE_PATH );
            // With the path deleted and the field nulled, a repeated RevertItems returns early and
            // the next Add creates a fresh dictionary.
            stateData = null;
        }

        private static void CreateStateData()
        {
            stateData = new Dictionary<string, object>();

            KittyDataManager.State.Set<Dictionary<string, object>>( STATE_PATH, stateData );
        }
        #endregion
    }
}
