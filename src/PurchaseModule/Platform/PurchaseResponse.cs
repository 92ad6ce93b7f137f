using System.Collections.Generic;

namespace PurchaseModule.Platform
{
    /// <summary>
    /// What a platform store reports for a purchase: its receipts, sent on to the server's
    /// fulfill API for checking.
    /// </summary>
    public class PurchaseResponse
    {
        public class GooglePlayReceipt
        {
            public string Signature { get; set; }
            public string SignedData { get; set; }
        }

        public class AmazonAppstoreReceipt
        {
            public string Receipt { get; set; }
            public string User { get; set; }
        }

        public class Receipt
        {
            public string ProductId { get; set; }
            public string OrderId { get; set; }
            public string Currency { get; set; }
            public double Price { get; set; }
            public GooglePlayReceipt GooglePlay { get; set; }
            public AmazonAppstoreReceipt AmazonAppstore { get; set; }
        }

        public List<Receipt> Receipts { get; } = new List<Receipt>();

        /// <summary>
        /// The whole receipt as the store gave it (App Store).
        /// </summary>
        public string ReceiptData { get; set; }
    }
}
