/*
 * Read-only view of a store purchase: ids, state and UTC transaction time.
 */
using System;

namespace GardaRia.Models.IAP
{
    public interface ISubscriptionPurchase
    {
        #region Properties

        string Id { get; }
        PurchaseState State { get; }
        string ProductId { get; }
        DateTime TransactionDateUtc { get; }
        #endregion
    }
}
