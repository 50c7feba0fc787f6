/*
 * Returns fixed-size orders for a system drawn by weight from the request: every goods bucket asks
 * for three goods-wheat, and trains, MPS and fishing orders each need a count of 3. No building or
 * level check is made, and any other order type throws NotSupportedException.
 */
using System;
using System.Linq;
using Core;
using Kitty.Orders.Types;

namespace Kitty.Orders {
    public class StaticOrderProvider : IOrderProvider {
        public StaticOrderProvider() {
        }

        public Order CreateOrder(OrderRequest request) {
            var system = new WeightedRandomizer<SystemRequest>(request.Systems).GetRandomEntry();

            switch (system.Type) {
                case OrderType.Goods: {
                    GoodsRequest goodsRequest = (GoodsRequest)system;
                    var buckets = Enumerable.Range(0, goodsRequest.BucketCount)
                        .Select((_) => new GoodsOrder.Bucket("goods-wheat", 3))
                        .ToList();
                    return new GoodsOrder(buckets);
                }

                case OrderType.Trains: {
                    return new TrainsOrder(3);
                }

                case OrderType.MPS: {
                    return new MPSOrder(3);
                }

                case OrderType.Fishing: {
                    return new FishingOrder(3);
                }

                default: {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
}
