namespace RestaurantApp.Enums
{
    /// <summary>
    /// State of a transaction in the history (api/transaction/history?statusID=), like RestaurantApp.Model.Transaction.StatusEnum
    /// </summary>
    public enum StateType : short
    {
        Paid = 2
    }
}
