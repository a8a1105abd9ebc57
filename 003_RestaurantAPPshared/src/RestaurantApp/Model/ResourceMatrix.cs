/*
 * Models one cell of a store zone's layout and builds three views of that layout: a list of cells
 * with free periods, per-day cells for a month, and a positional grid. Each static Get starts from
 * the store's ResourcesMatrix entries and pairs them with ResourceType data. It then applies
 * server occupancy from GetUsed or GetOcupation and overlays cells already in manager.CurrentCart.
 * If the server call fails, Get returns null. The cells Get builds carry the manager and zone that
 * Reserve and CancelReservation need; those methods add or remove a cart item, flip Status between
 * Free and Selected, and raise the zone's OnMatrixChanged.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    public class ResourceMatrix : GenericObject
    {
        /// <summary>
        /// Values 1 and 2 describe availability in the layout; 11 to 14 are server status IDs
        /// shifted by 10, as the Get overloads do with 10 + StatusID (e.g. StatusID 3 becomes
        /// Reserved).
        /// </summary>
        public enum StatusEnum
        {
            Free = 1,
            UnAvailable = 2,
            Selected = 11,
            Used = 12,
            Reserved = 13,
            Canceled = 14
        }

        public long ResourceMatrixID { get; set; }
        public long ResourceTypeID { get; set; }
        public long ResourceZoneID { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Backing value for Status; it is hidden while StatusInt is 2.
        /// </summary>
        private StatusEnum StatusPrivate;
        public ResourceType Resource { get; set; }

        public decimal UnitValue { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// StartingTime and EndingTime are the window passed to Get; Reserve hands them to the
        /// cart.
        /// </summary>
        public DateTime StartingTime { get; set; }
        public DateTime EndingTime { get; set; }
        /// <summary>
        /// Set by Reserve and handed back to the cart by CancelReservation, so a cell must be
        /// cancelled through the same instance that reserved it.
        /// </summary>
        public CartResourceItem CartItem { get; set; }
        /// <summary>
        /// This field and ClientName are filled only by the grid Get, from the server's usage
        /// record.
        /// </summary>
        public long ResourceReservationDetailID { get; set; }

        /// <summary>
        /// Day of month; set only by the month-view Get, where it also drives StartingTime and
        /// EndingTime.
        /// </summary>
        public int day { get; set; }

        public string ClientName { get; set; }

        internal ResourceZone Zone { get; set; }

        /// <summary>
        /// Raw status from the store data; the Get builders map 2 to UnAvailable and anything else
        /// to Free.
        /// </summary>
        public int StatusInt { get; set; }

        /// <summary>
        /// A StatusInt of 2 overrides whatever was assigned, so setting Status on such a cell has
        /// no visible effect.
        /// </summary>
        public StatusEnum Status
        {
            get
            {
                if (StatusInt == 2)
                    return StatusEnum.UnAvailable;
                return StatusPrivate;
            }
            set
            {
                StatusPrivate = value;
            }
        }

        /// <summary>
        /// Filled only by the list Get, as that cell's own copy of its type's periods minus the
        /// booked ones.
        /// </summary>
        public List<ResourcePeriod> AvailableResourcesPeriod { get; set; }
        /// <summary>
        /// Set only by the Get overloads; Reserve and CancelReservation dereference it and Zone, so
        /// they need a cell produced by Get.
        /// </summary>
        private Manager manager { get; set; }

        /// <summary>
        /// Only a Free cell can be reserved; any other status returns false. All extras are checked
        /// against MaxAllowed before anything is added, e.g. Quantity 3 with MaxAllowed 2 returns
        /// false with no cart item added.
        /// </summary>
        public bool Reserve(List<CartResourceExtra> extras = null)
        {
            if (this.Status != StatusEnum.Free)
                return false;
            // This runs before the extras check, so a cart may be created even when the call then
            // returns false.
            if (manager.CurrentCart == null || manager.CurrentCart.StoreId == 0)
            {
                manager.CreateCart(Zone.StoreID);
            }

            if (extras != null && extras.Count >0)
            {
                foreach (var item in extras)
                {
                    if (item.Quantity > item.Resource.MaxAllowed)
                        return false;
                }
            }


            // Uses the type's period marked Selected; if none is marked, null is passed to the
            // cart.
            var period = this.Resource.ResourcesPeriod.FirstOrDefault(x => x.Selected);
            CartItem = manager.CurrentCart.Add(this, period, StartingTime, EndingTime);
            // From now on a second Reserve on this cell returns false until it is cancelled.
            this.Status = StatusEnum.Selected;



            if (extras != null && extras.Count > 0)
            {
                foreach (var item in extras)
                {
                    this.CartItem.AddExtra(item);
                }
            }


            // Raised only after the cart and Status are updated, so listeners see the final state.
            Zone.OnMatrixChanged(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Returns true in every case; a Free cell is left alone, otherwise its CartItem is removed
        /// from the current cart and the cell becomes Free.
        /// </summary>
        public bool CancelReservation()
        {
            if (Status == StatusEnum.Free)
                return true;

            manager.CurrentCart.Remove(CartItem, true);
            this.Status = StatusEnum.Free;
            Zone.OnMatrixChanged(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Counts every cached cell of the store, across all zones.
        /// </summary>
        public static int Count(Manager manager, long storeID)
        {
            return manager.GetStore(storeID).ResourcesMatrix.Count;
        }

        /// <summary>
        /// Returns fresh copies of the zone's cells, each Free or UnAvailable, or null if GetUsed
        /// fails. Cells whose ResourceType is not returned are dropped. Bookings do not change
        /// Status here; they remove the booked period from the cell's AvailableResourcesPeriod. For
        /// example, a cell offering lunch and dinner with dinner booked ends up listing only lunch.
        /// </summary>
        public static List<ResourceMatrix> Get(Manager manager, long storeID, ResourceZone zone, DateTime startDate, DateTime endDate, bool forStoreOnly = false)
        {

            var store = manager.GetStore(storeID);
            var resourcesUsed = GetUsed(manager, storeID, zone, startDate, endDate,null, forStoreOnly);
            if (resourcesUsed == null)
                return null;

            var list = store.ResourcesMatrix.Where(query => query.ResourceZoneID == zone.ResourceZoneID).ToList();
            var idsResource = list.Select(query => query.ResourceTypeID).ToList();
            var resources = ResourceType.Get(manager, storeID, idsResource);

            ////Build Static Matrix
            var resourcesToShow = new List<ResourceMatrix>();
            foreach (var matrix in list)
            {
                var resource = resources.FirstOrDefault(query => query.ResourceTypeID == matrix.ResourceTypeID);
                if (resource != null)
                    resourcesToShow.Add(new ResourceMatrix()
                    {
                        PositionX = matrix.PositionX,
                        PositionY = matrix.PositionY,
                        Label = matrix.Label,
                        ResourceMatrixID = matrix.ResourceMatrixID,
                        Status = matrix.StatusInt != 2 ? StatusEnum.Free : StatusEnum.UnAvailable,
                        Resource = resource,
                        ResourceZoneID = matrix.ResourceZoneID,
                        ResourceTypeID = matrix.ResourceTypeID,
                        Zone = zone,
                        manager = manager,
                        StartingTime = startDate,
                        EndingTime = endDate,
                        AvailableResourcesPeriod = resource.ResourcesPeriod.Where(q=> true).ToList()
                    }) ;
            }
            ////Update Status for Used Resources
            foreach (var reservationDetail in resourcesUsed)
            {
                // Usage records for cells outside this zone, or for periods the cell does not
                // offer, are ignored.
                var resource = resourcesToShow.FirstOrDefault(query => query.ResourceMatrixID == reservationDetail.ResourceMatrixID);
                if (resource != null)
                {
                    var period = resource.AvailableResourcesPeriod.FirstOrDefault(query => query.ResourcePeriodID == reservationDetail.ResourcePeriodID);
                    if (period != null)
                        resource.AvailableResourcesPeriod.Remove(period);
                }
            }
            return resourcesToShow;
        }
        /// <summary>
        /// gets the resources of a zone for every day of a month, with cart items and occupation applied
        /// </summary>
        /// <param name="storeID">the store id</param>
        /// <param name="zone"> specific zone to search </param>
        /// <param name="period"> specific period to search</param>
        /// <param name="resourceType"> the specific resource type to search</param>
        /// <param name="month">the month we need to show information from</param>
        /// <returns>List of resource matrix</returns>
        public static List<ResourceMatrix> Get(Manager manager, long storeID, ResourceZone zone, ResourcePeriod period, ResourceType resourceType, int month)
        {
            // Returns null if GetOcupation fails, before any cells are built.
            var resourcesOcupation = GetOcupation(manager, zone.ResourceZoneID, period.ResourcePeriodID, resourceType.ResourceTypeID, month);
            if (resourcesOcupation == null)
                return null;
            // The month is always taken in the current year; month must be 1 to 12 or DaysInMonth
            // throws, and February yields 29 days in a leap year.
            var days = DateTime.DaysInMonth(DateTime.Now.Year, month);
            var store = manager.GetStore(storeID);
            var list = new List<ResourceMatrix>();

            // Builds one shallow copy of each matching cell per day; for example, 3 cells over 30
            // days give 90 entries that differ only in day.
            for (int i = 1; i <= days; i++)
            {
                var localItems = store.ResourcesMatrix.Where(x => x.ResourceZoneID == zone.ResourceZoneID && x.ResourceTypeID == resourceType.ResourceTypeID)
                   .ToList()
                   .Select(item =>
                   {
                       // MemberwiseClone is a shallow copy, so each clone can hold its own day
                       // while reference members such as Resource stay shared.
                       var newItem = (ResourceMatrix)item.MemberwiseClone();
                       return newItem;
                   }).ToList();
                foreach (var item in localItems)
                {
                    item.day = i;
                }
                list = list.Union(localItems).ToList();
            }
            var resourcesIds = list.Select(x => x.ResourceTypeID);
            // The join drops cell-days whose type is not returned for this period. It builds new
            // cells dated at midnight of their day, with StartingTime equal to EndingTime.
            var resourcesMatrix = ResourceType.Get(manager, storeID, resourcesIds, period).Join(list,
                    r => r.ResourceTypeID,
                    m => m.ResourceTypeID,
                    (r, m) =>
                    {
                        var matrix = new ResourceMatrix()
                        {
                            PositionX = m.PositionX,
                            PositionY = m.PositionY,
                            Label = m.Label,
                            ResourceMatrixID = m.ResourceMatrixID,
                            Status = m.StatusInt != 2 ? StatusEnum.Free : StatusEnum.UnAvailable, 
                            Resource = r,
                            ResourceZoneID = m.ResourceZoneID,
                            ResourceTypeID = m.ResourceTypeID,
                            Zone = zone,
                            StartingTime = new DateTime(DateTime.Now.Year, month, m.day),
                            EndingTime = new DateTime(DateTime.Now.Year, month, m.day),
                            manager = manager,
                            day = m.day
                        };
                        return matrix;
                    }).ToList();


            //////ADD reservation in Cart

            for (int i = 1; i <= days; i++)
            {
                // For each day, cart items in this zone whose span overlaps that day and whose
                // period overlaps the requested one replace the generated cell with the same ID
                // and day, so the cart's own instance (usually Selected) is returned.
                if (manager.CurrentCart != null && manager.CurrentCart.CartType == Cart.CartTypeEnum.Resources)
                {
                    var cartItems = manager.CurrentCart.Resources.Where(r => r.resourceMatrix.ResourceZoneID == zone.ResourceZoneID)
                        .Where(x => Overlay(x.StartingTime,new DateTime(DateTime.Now.Year, month, i),x.EndingTime,new DateTime(DateTime.Now.Year, month, i)))
                        .Where(x => x.ResourcePeriod.Overlay(period))
                        .Select(x => x.resourceMatrix);
                    foreach (var resourceMatrix in cartItems)
                    {
                        var resourceToDelete = resourcesMatrix.FirstOrDefault(x => x.ResourceMatrixID == resourceMatrix.ResourceMatrixID && x.StartingTime.Day == resourceMatrix.StartingTime.Day);
                        resourcesMatrix.Remove(resourceToDelete);
                        resourcesMatrix.Add(resourceMatrix);
                    }
                }
            }
            //Add occupation
            foreach (var item in resourcesOcupation)
            {
                // Matches on cell ID and day of month. Occupancy is applied after the cart
                // overlay, so server status wins on a cell that is also in the cart, and it may
                // change the cart's own instance.
                var resourceMatrix = resourcesMatrix.FirstOrDefault(x => (x.ResourceMatrixID == item.ResourceMatrixID && x.StartingTime.Day == item.Day));
                // Shifts the server StatusID into StatusEnum, e.g. 2 becomes Used (12).
                resourceMatrix.Status = (StatusEnum)(int)(10 + item.StatusID);
                resourcesMatrix.Remove(resourceMatrix);
                resourcesMatrix.Add(resourceMatrix);
            }



            return resourcesMatrix;
        }

        /// <summary>
        /// Returns a grid indexed [PositionX, PositionY], or [PositionY, PositionX] when
        /// invertedMatrix is true; empty positions are null, and the result is null if GetUsed
        /// fails.
        /// </summary>
        public static ResourceMatrix[,] Get(Manager manager, long storeID, ResourceZone zone, DateTime begin, DateTime end, ResourcePeriod period, bool invertedMatrix = false, bool forStoreOnly = false)
        {
            var store = manager.GetStore(storeID);
            var resourcesUsed = GetUsed(manager, storeID, zone, begin, end, period, forStoreOnly);
            if (resourcesUsed == null)
                return null;

            var list = store.ResourcesMatrix.Where(query => query.ResourceZoneID == zone.ResourceZoneID);
            var idsResource = list.Select(query => query.ResourceTypeID);
            var resources = ResourceType.Get(manager, storeID, idsResource, period);
            // This join is never materialized, so each enumeration reruns it and creates new
            // instances. The used-cell loop therefore writes its updated instances back into the
            // grid rather than relying on the ones placed by the scan.
            var resourcesWithSelectedPeriod = resources.Join(list,
                h => h.ResourceTypeID,
                m => m.ResourceTypeID,
                (r, m) => new ResourceMatrix
                {
                    PositionX = m.PositionX,
                    PositionY = m.PositionY,
                    Label = m.Label,
                    ResourceMatrixID = m.ResourceMatrixID,
                    Status = m.StatusInt != 2 ? StatusEnum.Free : StatusEnum.UnAvailable,
                    Resource = r,
                    ResourceZoneID =  m.ResourceZoneID,
                    ResourceTypeID = m.ResourceTypeID,
                    Zone = zone,
                    manager = manager,
                    StartingTime = begin,
                    EndingTime = end
                });

            ResourceMatrix[,] matrix = null;

            if (!invertedMatrix)
            {
                matrix = new ResourceMatrix[zone.Width, zone.Height];
            }
            else
            {
                matrix = new ResourceMatrix[zone.Height, zone.Width];
            }



            for (int w = 0; w < zone.Width; w++)
            {
                for (int h = 0; h < zone.Height; h++)
                {
                    // Re-enumerates the deferred join once per position; only positions within
                    // zone Width and Height are scanned, and the first cell found at a position
                    // wins.
                    var resource = resourcesWithSelectedPeriod.Where(x => x.PositionX == w && x.PositionY == h).ToList();
                    if (resource == null || resource.Count == 0)
                    {
                        if (!invertedMatrix)
                            matrix[w, h] = null;
                        else
                            matrix[h, w] = null;
                    }
                    else
                    {
                        if (!invertedMatrix)
                            matrix[w, h] = resource.FirstOrDefault();
                        else
                            matrix[h, w] = resource.FirstOrDefault();
                    }
                }
            }

            if (resourcesUsed != null)
            {
                // The join yields a cell once per matching usage record, but FirstOrDefault always
                // takes the first record, so duplicate records rewrite the same data.
                foreach (var q in resourcesWithSelectedPeriod.Join(resourcesUsed, q => q.ResourceMatrixID, u => u.ResourceMatrixID, (q, u) => q))
                {
                    var period_used = resourcesUsed.FirstOrDefault(x => x.ResourceMatrixID == q.ResourceMatrixID);
                    // For example, StatusID 3 gives Reserved (13).
                    q.Status = (StatusEnum)(10 + period_used.StatusID);
                    q.ResourceReservationDetailID = period_used.ResourceReservationDetailID;
                    q.ClientName = period_used.ClientName;

                    if (!invertedMatrix)
                        matrix[q.PositionX , q.PositionY] = q;
                    else
                        matrix[q.PositionY, q.PositionX] = q;

                }
            }

            // Applied last, so a cell in the cart shows the cart's instance even if the server
            // reported it as used; this is the opposite order from the month view.
            if (manager.CurrentCart != null && manager.CurrentCart.CartType == Cart.CartTypeEnum.Resources)
            {
                foreach (var q in manager.CurrentCart.Resources
                    .Where(r => r.resourceMatrix.ResourceZoneID == zone.ResourceZoneID)
                    .Where(x => Overlay(x.StartingTime, begin, x.EndingTime, end))
                    .Where(x => x.ResourcePeriod.Overlay(period))
                    .Select(x => x.resourceMatrix))
                {
                    if (!invertedMatrix)
                        matrix[q.PositionX , q.PositionY] = q;
                    else
                        matrix[q.PositionY, q.PositionX] = q;
                }
            }

            return matrix;
        }

       

        /// <summary>
        /// Closed-interval overlap of [TS, TE] with [BS, BE], with arguments interleaved as start,
        /// start, end, end. Shared endpoints count, e.g. 10:00–12:00 against 12:00–14:00 is true
        /// through the second check.
        /// </summary>
        static bool Overlay(DateTime TS, DateTime BS, DateTime TE, DateTime BE)
        {
            if (TS >= BS && TS <= BE)
                return true;

            if(TE <= BE && TE >= BS)
                return true;
            if(TS <= BS && TE >= BE)
                return true;
            return false;
        }


        /// <summary>
        /// The dates are sent as yyyy-MM-dd, so time of day is dropped; periodID is added only when
        /// a period is given. A body of exactly "[]" yields an empty list. Otherwise the
        /// "ResourceMatrix" array is read. Any exception, including a missing key (which leaves
        /// jResult2 null), returns null, and the callers pass that null on.
        /// </summary>
        static List<ResourceReservationDetail> GetUsed(Manager manager, long storeID, ResourceZone zone, DateTime begin, DateTime end, ResourcePeriod period = null, bool forStoreOnly = false)
        {
            string endPoint = $"api/resource/GetMatrixInUse?storeID={storeID}&zoneID={zone.ResourceZoneID}&start={begin.ToString("yyyy-MM-dd")}&end={end.ToString("yyyy-MM-dd")}&forStoreOnly={forStoreOnly}";
            if (period != null)
            {
                endPoint += $"&periodID={period.ResourcePeriodID}";
            }
            List<ResourceReservationDetail> result = new List<ResourceReservationDetail>();

            try
            {
                var list = manager.http.getRestResponse(endPoint);

                if (list == "[]")
                    return result;
                var jResult2 = JObject.Parse(list)["ResourceMatrix"] as JArray;
                var serialize = Utils.Deserialize<List<ResourceReservationDetail>>(jResult2.ToString());

                return serialize;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Same contract as GetUsed, reading the "Ocupation" array: an empty list for "[]" and null
        /// for any failure. The month is sent without a year.
        /// </summary>
        public static List<ResourceOcupation> GetOcupation(Manager manager, long zoneID, long periodID, long resourceTypeId, int month)
        {
            var result = new List<ResourceOcupation>();
            string endPoint = $"api/resource/GetOcupationByMonth?periodID={periodID}&zoneID={zoneID}&resourceTypeId={resourceTypeId}&month={month}";
            endPoint = string.Format(endPoint, periodID, zoneID, resourceTypeId, month);
            try
            {
                var list = manager.http.getRestResponse(endPoint);

                if (list == "[]")
                    return result;
                var jResult2 = JObject.Parse(list)["Ocupation"] as JArray;
                var serialize = Utils.Deserialize<List<ResourceOcupation>>(jResult2.ToString());

                return serialize;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
