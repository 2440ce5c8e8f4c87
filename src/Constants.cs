using System.Configuration;

namespace TeltaLia
{
    class Constants
    {
        public const string AppName = "Selredex Connector";

        public const string RegistryBaseSubkey = @"SOFTWARE\Selredex\SelredexClient";
        public static readonly string ClientUpdateRequiredUri = ConfigurationManager.AppSettings["ClientUpdateRequiredUri"] ?? @"https://download.connector.example/required.htm";
        public static readonly string ClientDownloadUri = ConfigurationManager.AppSettings["ClientDownloadUri"] ?? @"https://download.connector.example/";

        public const string ClientGUID = "{F2CA3ACF-47A0-47C2-A3DA-10ED511A4461}";

        // Constants used for subscribing to Quickbooks QBXML events
        public const string UIEventSubscription = 
            "<?xml version=\"1.0\"?><?qbxml version=\"5.0\"?><QBXML>" +
                "<QBXMLSubscriptionMsgsRq>" +
                "<UIEventSubscriptionAddRq>" +
                "<UIEventSubscriptionAdd>" +
                "<SubscriberID>{99aa8bba-f88d-4922-b982-1379a817a075}</SubscriberID>" +
                "<COMCallbackInfo>" +
                "<AppName>Selredex Connector</AppName>" +
                "<CLSID>" + ClientGUID + "</CLSID>" +
                "</COMCallbackInfo>" +
                "<DeliveryPolicy>DeliverAlways</DeliveryPolicy>" +
                "<CompanyFileEventSubscription>" +
                "<CompanyFileEventOperation >Open</CompanyFileEventOperation>" +
                "<CompanyFileEventOperation >Close</CompanyFileEventOperation>" +
                "</CompanyFileEventSubscription>" +
                "</UIEventSubscriptionAdd>" +
                "</UIEventSubscriptionAddRq>" +
                "</QBXMLSubscriptionMsgsRq>" +
            "</QBXML>"; 
        
        public const string DataEventSubscription = "<?xml version=\"1.0\"?>" +
"<?qbxml version=\"5.0\"?>" +
"<QBXML>" +
"<QBXMLSubscriptionMsgsRq>" +
"<DataEventSubscriptionAddRq>" +
"<DataEventSubscriptionAdd>" +
"<SubscriberID>{99aa8bba-f88d-4922-b982-1379a817a075}</SubscriberID>" +
"<COMCallbackInfo>" +
"<AppName>Selredex Connector</AppName>" +
"<CLSID>" + ClientGUID + "</CLSID>" +
"</COMCallbackInfo>" +
"<DeliveryPolicy>DeliverOnlyIfRunning</DeliveryPolicy>" +
"<TrackLostEvents>All</TrackLostEvents>" +
"<DeliverOwnEvents>false</DeliverOwnEvents>" +
"<ListEventSubscription>" +
"<ListEventType>Account</ListEventType>" +
"<ListEventType>Class</ListEventType>" +
"<ListEventType>Customer</ListEventType>" +
"<ListEventType>CustomerMsg</ListEventType>" +
"<ListEventType>CustomerType</ListEventType>" +
"<ListEventType>DateDrivenTerms</ListEventType>" +
"<ListEventType>Employee</ListEventType>" +
"<ListEventType>ItemDiscount</ListEventType>" +
"<ListEventType>ItemFixedAsset</ListEventType>" +
"<ListEventType>ItemGroup</ListEventType>" +
"<ListEventType>ItemInventory</ListEventType>" +
"<ListEventType>ItemInventoryAssembly</ListEventType>" +
"<ListEventType>ItemNonInventory</ListEventType>" +
"<ListEventType>ItemOtherCharge</ListEventType>" +
"<ListEventType>ItemPayment</ListEventType>" +
"<ListEventType>ItemSalesTax</ListEventType>" +
"<ListEventType>ItemSalesTaxGroup</ListEventType>" +
"<ListEventType>ItemService</ListEventType>" +
"<ListEventType>ItemSubtotal</ListEventType>" +
"<ListEventType>JobType</ListEventType>" +
"<ListEventType>OtherName</ListEventType>" +
"<ListEventType>PaymentMethod</ListEventType>" +
"<ListEventType>SalesRep</ListEventType>" +
"<ListEventType>SalesTaxCode</ListEventType>" +
"<ListEventType>ShipMethod</ListEventType>" +
"<ListEventType>StandardTerms</ListEventType>" +
"<ListEventType>ToDo</ListEventType>" +
"<ListEventType>Vendor</ListEventType>" +
"<ListEventType>VendorType</ListEventType>" +
"<ListEventOperation>Add</ListEventOperation>" +
"<ListEventOperation>Modify</ListEventOperation>" +
"<ListEventOperation>Delete</ListEventOperation>" +
"<ListEventOperation>Merge</ListEventOperation>" +
"</ListEventSubscription>" +
"<TxnEventSubscription>" +
"<TxnEventType>ARRefundCreditCard</TxnEventType>" +
"<TxnEventType>Bill</TxnEventType>" +
"<TxnEventType>BillPaymentCheck</TxnEventType>" +
"<TxnEventType>BillPaymentCreditCard</TxnEventType>" +
"<TxnEventType>Charge</TxnEventType>" +
"<TxnEventType>Check</TxnEventType>" +
"<TxnEventType>CreditCardCharge</TxnEventType>" +
"<TxnEventType>CreditCardCredit</TxnEventType>" +
"<TxnEventType>CreditMemo</TxnEventType>" +
"<TxnEventType>Deposit</TxnEventType>" +
"<TxnEventType>Estimate</TxnEventType>" +
"<TxnEventType>InventoryAdjustment</TxnEventType>" +
"<TxnEventType>Invoice</TxnEventType>" +
"<TxnEventType>ItemReceipt</TxnEventType>" +
"<TxnEventType>JournalEntry</TxnEventType>" +
"<TxnEventType>PurchaseOrder</TxnEventType>" +
"<TxnEventType>ReceivePayment</TxnEventType>" +
"<TxnEventType>SalesOrder</TxnEventType>" +
"<TxnEventType>SalesReceipt</TxnEventType>" +
"<TxnEventType>SalesTaxPaymentCheck</TxnEventType>" +
"<TxnEventType>TimeTracking</TxnEventType>" +
"<TxnEventType>VendorCredit</TxnEventType>" +
"<TxnEventOperation>Add</TxnEventOperation>" +
"<TxnEventOperation>Modify</TxnEventOperation>" +
"<TxnEventOperation>Delete</TxnEventOperation>" +
"</TxnEventSubscription>" +
"</DataEventSubscriptionAdd>" +
"</DataEventSubscriptionAddRq>" +
"</QBXMLSubscriptionMsgsRq>" +
"</QBXML>";

        public const string UIEventUnsubscription =
            "<?xml version=\"1.0\"?><?qbxml version=\"5.0\"?><QBXML>" +
            "<QBXMLSubscriptionMsgsRq>" +
            "<SubscriptionDelRq>" +
            "<SubscriberID>{99aa8bba-f88d-4922-b982-1379a817a075}</SubscriberID>" +
            "<SubscriptionType>UI</SubscriptionType>" +
            "</SubscriptionDelRq>" +
            "</QBXMLSubscriptionMsgsRq>" +
            "</QBXML>";
        public const string DataEventUnsubscription =
            "<?xml version=\"1.0\"?><?qbxml version=\"5.0\"?><QBXML>" +
            "<QBXMLSubscriptionMsgsRq>" +
            "<SubscriptionDelRq>" +
            "<SubscriberID>{99aa8bba-f88d-4922-b982-1379a817a075}</SubscriberID>" +
            "<SubscriptionType>Data</SubscriptionType>" +
            "</SubscriptionDelRq>" +
            "</QBXMLSubscriptionMsgsRq>" +
            "</QBXML>";
    }
}
