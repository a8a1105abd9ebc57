/*
 * Outcome of reading a QR code. Type says whether the code pointed to a table, a store or a kiosk
 * transaction, and Result gives the matching status. Store or the nullable TransactionID carry the
 * item found. Neither enum sets explicit values, so each numbers from 0 in declared order.
 */
using System;
using RestaurantApp.Model;
namespace RestaurantApp
{
    public class QRCodeResult
    {
        public enum ErrorResult
        {
            QRCodeTable_OK,
            QRCodeTable_Invalid,
            QRCodeTable_Expired,
            Store_OK,
            Store_Invalid,
            TransactionKiosque_OK,
            TransactionKiosque_Invalid,
            TransactionKiosque_needLogin
        }

        public enum TypeResult
        {
            QRCodetable,
            Store,
            TransactionKiosque
        }

        public ErrorResult Result { get; set; }
        public TypeResult Type { get; set; }
        public StoreObject Store { get; set; }
        public long? TransactionID { get; set; }
    }
}
