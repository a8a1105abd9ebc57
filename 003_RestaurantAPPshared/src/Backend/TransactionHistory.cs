/*
 * Envelope of a transaction history reply. A code, status and message surround data: a list of
 * days, each holding its transactions with merchant, title, description, quantity and value.
 * Transactions360 keeps date and time as two separate DateTime fields.
 */
using System;
using System.Collections.Generic;
namespace RestaurantApp
{
    public class TransactionHistory
    {
        public int code { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public List<Data360> data { get; set; }
    }

    public class Data360
    {
        public DateTime date { get; set; }
        public List<Transactions360> transactions { get; set; }
    }

    public class Transactions360
    {
        public string id { get; set; }
        public string merchant { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public int qnt { get; set; }
        public double value { get; set; }
        public DateTime date { get; set; }
        public DateTime time { get; set; }
    }
}
