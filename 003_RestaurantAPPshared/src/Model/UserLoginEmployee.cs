namespace RestaurantApp.Model
{
    /// <summary>
    /// Answer of the employee login (api/employee/Login).
    /// </summary>
    public class UserLoginEmployee
    {
        public string access_token { get; set; }
    }
}
