/*
 * Local settings record. The constructor fixes ID at 1 and stamps LocalUpdateDate with the current
 * UTC time, while LastVersion starts at 0.
 */
using System;

namespace RestaurantApp.Model
{
    public class LocalConfig
    {
        public int ID { get; set; }
        public DateTime LocalUpdateDate { get; set; }
        public long LastVersion { get; set; }

        public LocalConfig()
        {
            this.ID = 1;
            this.LocalUpdateDate = DateTime.Now.ToUniversalTime();
        }
    }
}
