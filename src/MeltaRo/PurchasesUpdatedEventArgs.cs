/*
 * Event data carrying one settable flag, IsBought, for handlers of purchase-update events.
 */
using System;

namespace MeltaRo {
    public class PurchasesUpdatedEventArgs : EventArgs {
        public bool IsBought { get; set; }
    }
}
