/*
 * Defines the license record stored as JSON in each certificate, wrapped in ProductDataContainer
 * under a data property; LicenseManager uses Attributes, ActivationKey, ShouldCheckTime and
 * ShouldCheckPeriodically.
 */
using System;
using System.Collections.Generic;

namespace ObtaVio.Licensing
{
    public class ProductDataContainer
    {
        public ProductData data { get; set; }
    }

    public class ProductData
    {
        public String ActivationKey { get; set; }
        public Guid ProductKey { get; set; }
        public String DisplayName { get; set; }
        public Guid ProductCode { get; set; }
        public String GroupName { get; set; }
        public Guid LicenseGroup { get; set; }
        /// <summary>
        /// Holds the attribute ids that HasAttribute searches, compared by Guid value.
        /// </summary>
        public List<Guid> Attributes { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public String ComputerId { get; set; }
        public DateTime MaintenanceEndDate { get; set; }
        public Int32 CollaboLimit { get; set; }
        public Boolean IsDemoLicense { get; set; }
        public Boolean ShouldCheckPeriodically { get; set; }
        public Boolean ShouldCheckTime { get; set; }
    }
}
