namespace RestaurantApp.Enums
{
    /// <summary>
    /// Estado de uma transação no histórico (api/transaction/history?statusID=), como RestaurantApp.Model.Transaction.StatusEnum
    /// </summary>
    public enum StateType : short
    {
        Paid = 2
    }
}
