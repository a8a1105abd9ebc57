/*
 * Holds an application's publishing data for one platform: package name, status, icon, current
 * version, signing certificates with their passwords, a service key, and optional category and
 * rating ids.
 */
using System;

namespace RestaurantApp.Model
{
    public class ApplicationPlatform
    {
        public long ApplicationID { get; set; }
        public int PlatformID { get; set; }
        public string PackageName { get; set; }
        public int ApplicationStatusID { get; set; }
        public string Icon { get; set; }
        public long CurrentVersionID { get; set; }
        public string iOSCertificateSandbox { get; set; }
        public string iOSCertificateProduction { get; set; }
        public string iOSCertificateSandboxPassword { get; set; }
        public string iOSCertificateProductionPassword { get; set; }
        public string GoogleAPI { get; set; }
        public int? CategoryID { get; set; }
        public int? SubcategoryID { get; set; }
        public int? ApplicationRatingID { get; set; }
    }
}
