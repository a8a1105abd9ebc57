using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text;
using RestaurantApp.GoogleMapPlaceAPI;

namespace RestaurantApp.Model
{
    /// <summary>
    /// Store Object
    /// </summary>
    public class StoreObject
    {
        #region Public Attributes

        /// <summary>
        /// Set once the full store payload has been copied in, by Update or GetStore. While it is
        /// false and a manager is set, each lazy getter below calls Update again.
        /// </summary>
        internal bool full = false;

        /// <summary>
        /// The getter below fetches only while this is null. The other lazy getters call Update on
        /// every read, which does nothing once full is set.
        /// </summary>
        private List<StoreBusinessHour> storeBusinessHour;
        private List<Phone> phones;
        private List<ClientStoreImage> clientStoreImages;
        private List<SectionContentImage> sectionContentImages;
        private List<Email> emails;
        public Store store { get; set; }
        public Entity entity { get; set; }
        public EntityTranslation translation { get; set; }

        private List<PaymentMethodStore> paymentMethods;
        public SectionProductObject bestProduct;

        internal RatingOverall ratingOverall = null;

        private List<HappyHourConfig> happyHourConfig;
        private List<HappyHourProduct> happyHourProduct;
        /// <summary>
        /// Holds the last join of happy hour products with the active configs. happyHoursActive
        /// holds the config sequence that join was built from.
        /// </summary>
        private List<HappyHourProduct> HappyHourProducts;
        private IEnumerable<HappyHourConfig> happyHoursActive;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the horário
        /// </summary>
        /// <value>The horário.</value>
        public string StoreBusinessHourStr
        {
            get
            {
                // Translated free text overrides the structured hours. A stored two-character "\n"
                // becomes a real line break, so "Mon-Fri 9-18\nSat 10-14" shows as two lines.
                if (String.IsNullOrEmpty(this.translation.BusinessHour))
                {
                    // Otherwise each business hour is formatted with the manager's locale, one per
                    // line.
                    return String.Join(Environment.NewLine, RestaurantApp.Model.StoreBusinessHour.getString(this.StoreBusinessHour, manager.language.Locale));
                }
                else
                {
                    return this.translation.BusinessHour.Replace("\\n", Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Gets the horário.
        /// </summary>
        /// <value>The horário.</value>
        public List<StoreBusinessHour> StoreBusinessHour
        {
            get
            {
                // Only a null list triggers a fetch. An empty list is returned as it is.
                if (storeBusinessHour == null)
                {
                    Update();
                }

                return storeBusinessHour;
            }
            set => storeBusinessHour = value;
        }

        public string brandLogo
        {
            get { return store.BrandLogo; }
        }

        /// <summary>
        /// Gets the address of the store
        /// </summary>
        /// <value>The address.</value>
        public Address address { get; set; }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>The location.</value>
        public Location location
        {
            get
            {
                // With no address, an empty Location is returned rather than null.
                if (address == null)
                    return new Location();
                else
                    return address.location;
            }
        }

        /// <summary>
        /// Gets the phones.
        /// </summary>
        /// <value>The phones.</value>
        public List<Phone> Phones
        {
            get
            {
                // After the first successful Update, or when manager is null, this only returns
                // the field.
                Update();
                return phones;
            }
            set => phones = value;
        }

        /// <summary>
        /// Gets the client store images.
        /// </summary>
        /// <value>The client store images.</value>
        public List<ClientStoreImage> ClientStoreImages
        {
            get
            {
                Update();
                return clientStoreImages;
            }
            set => clientStoreImages = value;
        }

        /// <summary>
        /// Gets the section content images.
        /// </summary>
        /// <value>The section content images.</value>
        public List<SectionContentImage> SectionContentImages
        {
            get
            {
                Update();
                return sectionContentImages;
            }
            set => sectionContentImages = value;
        }

        /// <summary>
        /// Gets the emails.
        /// </summary>
        /// <value>The emails.</value>
        public List<Email> Emails
        {
            get
            {
                Update();
                return emails;
            }
            set => emails = value;
        }

        /// <summary>
        /// Gets the galery.
        /// </summary>
        /// <value>The galery.</value>
        public List<SectionContentImage> galery
        {
            get
            {
                SectionContentImage image = new SectionContentImage {};
                // If the entity has an image and the store has no section images, that image is
                // added to the cached list at position -1. It then sorts ahead of any non-negative
                // position. The count is no longer zero afterwards, so it is added only once.
                if (entity.Image != null)
                {
                    if(SectionContentImages.Count == 0)
                    {
                        image.ImagePath = entity.Image;
                        image.Position = -1;
                        image.Published = true;
                        SectionContentImages.Add(image);
                    }
                }
                // Returns a new sorted list. The order of the cached list itself is not changed.
                return SectionContentImages.OrderBy(x => x.Position).ToList();
            }
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update(bool force = false)
        {
            try
            {
                // Runs when not yet full and a manager is attached, or whenever force is true.
                // With force, GetStore skips the manager cache and fetches again.
                if ((!full && manager != null) || force)
                {
                    StoreObject s = StoreObject.GetStore(manager, store.StoreID, force);
                    // Address, translation and most lists are replaced by empty objects when the
                    // server sends null. Emails, entity and store are copied as they are.
                    this.address = s.address == null ? new Address() : s.address;
                    this.emails = s.Emails;
                    this.entity = s.entity;
                    this.happyHourConfig = s.HappyHourConfig == null ? new List<HappyHourConfig>() : s.HappyHourConfig;
                    this.happyHourProduct = s.HappyHourProduct == null ? new List<HappyHourProduct>() : s.HappyHourProduct;
                    this.paymentMethods = s.PaymentMethods == null ? new List<PaymentMethodStore>() : s.PaymentMethods;
                    this.phones = s.Phones == null ? new List<Phone>() : s.Phones;
                    this.clientStoreImages = s.ClientStoreImages == null ? new List<ClientStoreImage>() : s.ClientStoreImages;
                    this.sectionContentImages = s.SectionContentImages == null ? new List<SectionContentImage>() : s.SectionContentImages;
                    this.store = s.store;
                    this.storeBusinessHour = s.StoreBusinessHour == null ? new List<StoreBusinessHour>() : s.StoreBusinessHour;
                    this.translation = s.translation == null ? new EntityTranslation() : s.translation;

                    // Resource lists are copied as they are and may stay null. GetResourcesType
                    // treats a null ResourcesType as a reason to force a refresh.
                    this.ResourcesPeriod = s.ResourcesPeriod;
                    this.ResourcesType = s.ResourcesType;
                    this.ResourcesMatrix = s.ResourcesMatrix;
                    this.StoreResourcesType = s.StoreResourcesType;
                    this.ResourcesZone = s.ResourcesZone;
                    this.ResourcesZoneStock = s.ResourcesZoneStock;
                    this.ResourcesExtra = s.ResourcesExtra;
                    this.ResourcesTypeImage = s.ResourcesTypeImage;

                    // Set last, so full is true only when every copy above succeeded. An exception
                    // stops the copy part way and leaves full false, so the next getter tries
                    // again.
                    full = true;
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Gets the payment methods.
        /// </summary>
        /// <value>The payment methods.</value>
        public List<PaymentMethodStore> PaymentMethods
        {
            get
            {
                Update();
                return paymentMethods;
            }
            set => paymentMethods = value;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="T:RestaurantApp.Model.StoreObject"/> is open.
        /// </summary>
        /// <value><c>true</c> if is open; otherwise, <c>false</c>.</value>
        public bool isOpen
        {
            get
            {
                return RestaurantApp.Model.StoreBusinessHour.isOpen(this.StoreBusinessHour);
            }
        }

        /// <summary>
        /// Gets the characteristics.
        /// </summary>
        /// <value>The characteristics.</value>
        public List<CharacteristicOption> StoreCharacteristics { get; set; }

        /// <summary>
        /// Gets the characteristics.
        /// </summary>
        /// <value>The characteristics.</value>
        public List<CharacteristicsFreeText> StoreCharacteristicsFreeText { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is favorite.
        /// </summary>
        /// <value><c>true</c> if this instance is favorite; otherwise, <c>false</c>.</value>
        public bool IsFavorite
        {
            get
            {
                // False when no favorites are loaded or no user is logged in. Favorites are keyed
                // by the user's user_id.
                if (manager._favorites == null || manager._user == null)
                    return false;

                List<StoreObject> favorites;
                if (!manager._favorites.TryGetValue(manager._user.user_id, out favorites))
                    return false;

                if (favorites == null || !favorites.Any())
                    return false;

                // Matched by StoreID, not by reference, so a different instance of the same store
                // also counts.
                return favorites.Any(x => x.store.StoreID == this.store.StoreID);
            }
        }

        /// <summary>
        /// Gets the website orders URL.
        /// </summary>
        /// <value>The website orders URL.</value>
        public string WebSiteOrdersURL
        {
            get
            {
                if (this.manager == null || this.store == null || !this.store.WebSiteOrders)
                    return null;

                // TestVersion selects the test ordering host. BrandID is appended as the last path
                // segment, so brand 42 gives the base address followed by 42.
                string result = this.manager.TestVersion ? "https://orders-test.example/" : "https://orders.example/";
                result += this.store.BrandID;

                return result;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether this instance is open on date the specified date.
        /// </summary>
        /// <returns><c>true</c> if this instance is open on date the specified date; otherwise, <c>false</c>.</returns>
        /// <param name="date">Date.</param>
        public bool isOpenOnDate(DateTime date)
        {
            // The helper returns the matching business hour or null. Any non-null result means
            // open.
            return RestaurantApp.Model.StoreBusinessHour.isOpen(this.StoreBusinessHour, date) != null ? true : false;
        }

        /// <summary>
        /// Gets the current business hour.
        /// </summary>
        /// <returns>The current business hour.</returns>
        public StoreBusinessHour getCurrentBusinessHour()
        {
            return RestaurantApp.Model.StoreBusinessHour.isOpen(this.StoreBusinessHour, DateTime.Now);
        }

        #endregion

        /// <summary>
        /// Gets or sets the manager.
        /// </summary>
        /// <value>The manager.</value>
        public Manager manager { get; set; }

        /// <summary>
        /// Gets the delivery costs.
        /// </summary>
        /// <value>The delivery costs.</value>
        public List<StoreDeliveryProvider> DeliveryCosts { get; set; }

        /// <summary>
        /// Sets the best product.
        /// </summary>
        public void SetBestProduct()
        {
            bestProduct = new SectionProductObject
            {
            };
        }

        /// <summary>
        /// Gets the distance.
        /// </summary>
        /// <value>The distance.</value>
        public double Distance
        {
            get
            {
                try
                {
                    var address = this.address;
                    if (manager.CurrentLocation == null || address == null || !address.Latitude.HasValue || !address.Longitude.HasValue)
                    {
                        // A large sentinel distance for an unknown position or a failed
                        // calculation, so such stores sort after real distances.
                        return 9999999;
                    }
                    return GPSUtils.distance(manager.CurrentLocation.lat, manager.CurrentLocation.lng, (double)address.Latitude.Value, (double)address.Longitude.Value, 'K');
                }
                catch
                {
                    return 9999999;
                }
            }
        }

        /// <summary>
        /// Gets or sets the resources period.
        /// </summary>
        /// <value>The resources period.</value>
        public List<ResourcePeriod> ResourcesPeriod { get; set; }

        /// <summary>
        /// Gets or sets the type of the resources.
        /// </summary>
        /// <value>The type of the resources.</value>
        public List<ResourceType> ResourcesType { get; set; }

        /// <summary>
        /// Gets or sets the resources matrix.
        /// </summary>
        /// <value>The resources matrix.</value>
        public List<ResourceMatrix> ResourcesMatrix { get; set; }

        /// <summary>
        /// Gets or sets the type of the store resources.
        /// </summary>
        /// <value>The type of the store resources.</value>
        public List<StoreResourceType> StoreResourcesType { get; set; }

        /// <summary>
        /// Gets or sets the resources zone.
        /// </summary>
        /// <value>The resources zone.</value>
        public List<ResourceZone> ResourcesZone { get; set; }

        /// <summary>
        /// Gets or sets the resources zone stock.
        /// </summary>
        /// <value>The resources zone stock.</value>
        public List<ResourceZoneStock> ResourcesZoneStock { get; set; }

        /// <summary>
        /// Gets or sets the resources extra.
        /// </summary>
        /// <value>The resources extra.</value>
        public List<ResourceExtra> ResourcesExtra { get; set; }

        /// <summary>
        /// Gets or sets the resources type image.
        /// </summary>
        /// <value>The resources type image.</value>
        public List<ResourceTypeImage> ResourcesTypeImage { get; set; }

        /// <summary>
        /// Gets the store by its identifier.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="storeID"></param>
        /// <param name="forceUpdate"></param>
        /// <returns></returns>
        public static StoreObject GetStore(Manager manager, long storeID, bool forceUpdate = false)
        {
            // Non-positive IDs return null without a request.
            if (storeID <= 0)
                return null;

            // The version suffix is added only above 1. Version 3 calls GetStoreV3, while version
            // 1 or 0 calls GetStore.
            var ApiVersion = (manager.ApiVersion > 1 ? "V" + manager.ApiVersion.ToString() : "");
            string restCall = "api/query/GetStore" + ApiVersion + "?storeID=" + storeID + "&languageId=" + manager.CurrentLanguage.LanguageID.ToString();
            StoreObject sobj;
            // A cached entry is reused only if it is full, bound to a manager, and no refresh was
            // asked for. sobj is left null when the ID is not cached.
            if (manager._STORES_.TryGetValue(storeID, out sobj) && sobj.full && sobj.manager != null && !forceUpdate)
            {
                return sobj;
            }

            StoreObject data = Utils.Deserialize<StoreObject>(manager.http.getRestResponse(restCall));
            data.full = true;
            data.manager = manager;

            if (sobj == null)
                manager._STORES_.Add(storeID, data);
            else
            {
                // DeliveryCosts loaded on the replaced entry carry over, so a refresh does not
                // drop them.
                if (manager._STORES_[storeID].DeliveryCosts != null)
                    data.DeliveryCosts = manager._STORES_[storeID].DeliveryCosts;
                manager._STORES_[storeID] = data;
            }

            return data;
        }

        public static StoreObject GetStore(Manager manager, string storeExternalId, bool forceUpdate = false)
        {
            if (String.IsNullOrEmpty(storeExternalId))
                return null;

            // The cache is keyed by StoreID, which is known only from the response, so this
            // overload always makes the request first.
            string restCall = "api/query/GetStoreByHL?hardlock=" + storeExternalId + "&languageId=" + manager.CurrentLanguage.LanguageID.ToString();
            
            StoreObject data = Utils.Deserialize<StoreObject>(manager.http.getRestResponse(restCall));
            if (data == null || data.store.StoreID <= 0)
                return null;

            // If a usable cached instance exists, it is returned and the fresh response is
            // discarded.
            if (manager._STORES_.TryGetValue(data.store.StoreID, out StoreObject sobj) && sobj.full && sobj.manager != null && !forceUpdate)
            {
                return sobj;
            }

            data.full = true;
            data.manager = manager;

            if (sobj == null)
                manager._STORES_.Add(data.store.StoreID, data);
            else
            {
                if (manager._STORES_[data.store.StoreID].DeliveryCosts != null)
                    data.DeliveryCosts = manager._STORES_[data.store.StoreID].DeliveryCosts;

                manager._STORES_[data.store.StoreID] = data;
            }

            return data;
        }

		/// <summary>
		/// Gets the store ratings.
		/// </summary>
		/// <returns>The store ratings.</returns>
		public List<Rating> GetStoreRatings()
		{
			return Rating.GetRatings(this.manager, (long)RatingEntityEnum.Store, this.store.StoreID);
		}

		/// <summary>
		/// Gets the store ratings overall.
		/// </summary>
		/// <returns>The store ratings overall.</returns>
		public RatingOverall GetRatingsOverall()
		{
            // Fetched on first call only. Later calls return the stored value for this instance.
            if(ratingOverall == null)
            ratingOverall = Rating.GetRatingsOverall(this.manager, (long)RatingEntityEnum.Store, this.store.StoreID);

            return ratingOverall;
		}

		/// <summary>
		/// Gets the store products ratings.
		/// </summary>
		/// <returns>The store products ratings.</returns>
		public List<Rating> GetStoreProductsRatings()
		{
			return Rating.GetRatings(this.manager, (long)RatingEntityEnum.Product, this.store.StoreID);
		}

		/// <summary>
		/// Gets the store products ratings overall.
		/// </summary>
		/// <returns>The store products ratings overall.</returns>
		public RatingOverall GetStoreProductsRatingsOverall()
		{
			return Rating.GetRatingsOverall(this.manager, (long)RatingEntityEnum.Product, this.store.StoreID);
		}

		/// <summary>
		/// Rates the store simple.
		/// </summary>
		/// <returns><c>true</c>, if store simple was rated, <c>false</c> otherwise.</returns>
		/// <param name="stars">Stars.</param>
		/// <param name="text">Text.</param>
		/// <param name="title">Title.</param>
		public bool RateStoreSimple(int stars, string text, string title)
		{
			var result = Rating.Rate(this.manager, text, (long)RatingEntityEnum.Store, this.store.StoreID, title, stars);
            Update();
            return result;
		}

		/// <summary>
		/// Rates the store.
		/// </summary>
		/// <returns><c>true</c>, if store was rated, <c>false</c> otherwise.</returns>
		/// <param name="rates">Rates.</param>
		/// <param name="text">Text.</param>
		/// <param name="title">Title.</param>
		public bool RateStore(List<Rate> rates, string text, string title = "")
		{
            var result = Rating.Rate(this.manager, rates, text, (long)RatingEntityEnum.Store, this.store.StoreID, title, null);
            Update();
            return result;
		}

        /// <summary>
        /// Gets the client images.
        /// </summary>
        /// <returns>The client images.</returns>
        public List<ClientStoreImage> GetClientImages()
        {
            try
            {
                return ClientStoreImages;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the next periods for reservations.
        /// </summary>
        /// <returns>The next periods for reservations.</returns>
        /// <param name="refDate">Reference date</param>
        public List<DateTime> GetNextPeriodsForReservations(DateTime refDate)
        {
            // Checks three slots: 30 minutes before, at, and 30 minutes after refDate. Each is
            // kept only if the store is open then, in that order. For 20:00 the candidates are
            // 19:30, 20:00 and 20:30.
            List<DateTime> result = new List<DateTime>();
            if (this.isOpenOnDate(refDate.AddMinutes(-30)))
                result.Add(refDate.AddMinutes(-30));

            if (this.isOpenOnDate(refDate))
                result.Add(refDate);

            if (this.isOpenOnDate(refDate.AddMinutes(30)))
                result.Add(refDate.AddMinutes(30));

            return result;
        }

        /// <summary>
        /// Uploads the photo.
        /// </summary>
        /// <returns><c>true</c>, if photo was uploaded, <c>false</c> otherwise.</returns>
        /// <param name="photoBytes">Photo bytes.</param>
        public bool UploadPhoto(byte[] photoBytes)
        {
            string image = "";

            try
            {
                // The photo is uploaded first to obtain its URL, then that URL is registered
                // against the store. Any exception in either step returns false.
                image = HTTPUtils.UploadPhoto(photoBytes, store.BrandID);

                // For store 7 the body is {"StoreId": 7,"Images":[{"Url": "<uploaded url>"}]}.
                var json = "{\"StoreId\": " + store.StoreID.ToString() + ",\"Images\":[{\"Url\": \"" + image + "\"}]}";

                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                manager.http.postRestResponse("api/store/clientimages/add", content);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the resource period.
        /// </summary>
        /// <returns>The resource period.</returns>
        public List<ResourcePeriod> GetResourcePeriod()
        {
            return ResourcePeriod.Get(this.manager, this.store.StoreID);
        }

        /// <summary>
        /// Gets the resource zone.
        /// </summary>
        /// <returns>The resource zone.</returns>
        /// <param name="begin">Date.</param>
        /// <param name="end">Date.</param>
        /// <param name="period">Period.</param>
        [Obsolete("Method is deprecated, please use GetResourceZones.")]
        public ResourceZone GetResourceZone(DateTime begin, DateTime end, ResourcePeriod period, bool invertedMatrix = false)
        {
            // Both dates are truncated to midnight, and only the first zone returned is used.
            return ResourceZone.Get(this.manager, this.store.StoreID, begin.Date, end.Date, period, invertedMatrix).FirstOrDefault();
        }

        /// <summary>
        /// Gets the all available resource zone for the time frame.
        /// </summary>
        /// <returns>The resource zone.</returns>
        /// <param name="begin">Date.</param>
        /// <param name="end">Date.</param>
        /// <param name="period">Period.</param>
        public List<ResourceZone> GetResourceZones(DateTime begin, DateTime end, ResourcePeriod period, bool invertedMatrix = false, bool forStoreOnly = false)
        {
            return ResourceZone.Get(this.manager, this.store.StoreID, begin.Date, end.Date, period, invertedMatrix, forStoreOnly);
        }

        public List<ResourceZone> GetResourceZones(DateTime startDate, DateTime endDate, bool forStoreOnly = false)
        {
            return ResourceZone.Get(this.manager, this.store.StoreID, startDate.Date, endDate.Date, forStoreOnly);
        }

        /// <summary>
		/// Gets the resources type.
		/// </summary>
		/// <returns>The resources type.</returns>
		public List<ResourceType> GetResourcesType()
        {
            if (this.ResourcesType == null)
            {
                // Forcing skips both the full flag and the manager cache.
                Update(true);
            }

            return ResourcesType;
        }

		/// <summary>
		/// Gets the number of shadows.
		/// </summary>
		/// <returns>The number of shadows.</returns>
		public int GetNumberOfShadows()
        {
            // Returns 0 without a request when shadows are disabled.
            if (!store.Shadows)
                return 0;

            return ResourceMatrix.Count(this.manager, this.store.StoreID);
        }

        /// <summary>
        /// Gets a value indicating whether shadows are active.
        /// </summary>
        /// <value><c>true</c> if shadows active; otherwise, <c>false</c>.</value>
        public bool ShadowsActive
        {
            // Each read makes a count request, unless Shadows is off or PrivateShadows is on,
            // which short-circuits before the call.
            get => (store.Shadows && !store.PrivateShadows && ResourceMatrix.Count(this.manager, this.store.StoreID) > 0);
        }

        /// <summary>
        /// Gets the ocupation.
        /// </summary>
        /// <returns>The ocupation.</returns>
        /// <param name="period">Period.</param>
        /// <param name="resourceType">Resource type.</param>
        /// <param name="month">Month.</param>
        public ResourceZone GetOcupation(ResourcePeriod period, ResourceType resourceType, int month)
        {
            return ResourceZone.Get(this.manager, this.store.StoreID, period, resourceType, month).FirstOrDefault();
        }

        /// <summary>
        /// Gets the ocupations.
        /// </summary>
        /// <returns>The ocupations.</returns>
        /// <param name="period">Period.</param>
        /// <param name="resourceType">Resource type.</param>
        /// <param name="month">Month.</param>
        public List<ResourceZone> GetOcupations(ResourcePeriod period, ResourceType resourceType, int month)
        {
            return ResourceZone.Get(this.manager, this.store.StoreID, period, resourceType, month);
        }

        /// <summary>
        /// Gets the pending reservations.
        /// </summary>
        /// <returns>The pending reservations.</returns>
        /// <param name="date">Date.</param>
        [Obsolete("Method is deprecated, please use GetPendingReservations.")]
        public List<PendingReservation> GetPendingReservations(DateTime date)
        {
            ResourceZone zone = ResourceZone.GetZone(this);
            return ResourceReservation.GetPendingReservations(this.manager, date, this.store.StoreID, zone.ResourceZoneID);
        }

        public List<PendingReservation> GetPendingReservations(DateTime date, ResourceZone zone)
        {
            return ResourceReservation.GetPendingReservations(this.manager, date, this.store.StoreID, zone.ResourceZoneID);
        }

        /// <summary>
        /// Confirms the resource reservation.
        /// </summary>
        /// <returns><c>true</c>, if resource reservation was confirmed, <c>false</c> otherwise.</returns>
        /// <param name="resourceReservationID">Resource reservation I.</param>
        public bool ConfirmResourceReservation(long resourceReservationID)
        {
            return ResourceReservation.ConfirmResourceReservation(this.manager, resourceReservationID);
        }

        /// <summary>
        /// Cancels the resource reservation.
        /// </summary>
        /// <returns><c>true</c>, if resource reservation was canceled, <c>false</c> otherwise.</returns>
        /// <param name="resourceReservationID">Resource reservation I.</param>
        public bool CancelResourceReservation(long resourceReservationID)
        {
            return ResourceReservation.CancelResourceReservation(this.manager, resourceReservationID);
        }

        /// <summary>
        /// Gets the dashboard.
        /// </summary>
        /// <returns>The dashboard.</returns>
        /// <param name="manager">Manager.</param>
        /// <param name="begin">Begin.</param>
        /// <param name="end">End.</param>
        /// <param name="zone">Zone.</param>
        public ResourceDashboard GetDashboard(Manager manager, DateTime begin, DateTime end, ResourceZone zone = null)
        {
            if(zone==null)
            {
                // Falls back to the store's default zone. The request uses the manager argument,
                // not this.manager.
                zone = ResourceZone.GetZone(this);
            }
            return ResourceReservation.GetDashboard(manager, zone.ResourceZoneID, begin, end);
        }

        public CardInformation GetLoyaltyCardStatus(string codCard)
        {
            return this.manager.GetLoyaltyCardStatus(codCard, this.store.StoreID, false);
        }

        /// <summary>
        /// Gets or sets the happy hour config.
        /// </summary>
        /// <value>The happy hour config.</value>
        public List<HappyHourConfig> HappyHourConfig
        {
            // Unlike HappyHourProduct, this getter does not call Update. Until the store is loaded
            // it can be null, and HappyHoursActive then returns null.
            get => happyHourConfig;
            set => happyHourConfig = value; 
        }

        /// <summary>
        /// Gets the happy hour product.
        /// </summary>
        /// <value>The happy hour product.</value>
        public List<HappyHourProduct> HappyHourProduct
        {
            get
            {
                Update();
                return happyHourProduct;
            }
            set => happyHourProduct = value;
        }

        /// <summary>
        /// Gets the happy hours active.
        /// </summary>
        /// <value>The happy hours active.</value>
        public List<HappyHourProduct> HappyHoursActive
        {
            get
            {
                // No configuration gives null, not an empty list.
                if (this.HappyHourConfig == null || this.HappyHourConfig.Count == 0)
                {
                    return null;
                }

                // Deferred query, so Active() is evaluated again on Count and on the join.
                var activeHours = this.HappyHourConfig.Where(x => x.Active());
                if (activeHours.Count() > 0)
                {
                    if (this.happyHoursActive != activeHours)
                    {
                        // Keeps each product whose HappyHourID matches an active config. A product
                        // matching two active configs with the same ID appears twice.
                        this.HappyHourProducts = this.HappyHourProduct.Join(activeHours, hp => hp.HappyHourID, conf => conf.HappyHourID, (hp, conf) => hp).ToList();


                        this.happyHoursActive = activeHours;
                    }
                    return this.HappyHourProducts;
                }
                else
                {
                    // With no active config the cached join is cleared and null is returned.
                    this.HappyHourProducts = null;
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the loyalty system alternatives.
        /// </summary>
        /// <value>The loyalty system alternatives.</value>
		public List<int> GetLoyaltySystemAlternatives
		{
			get
			{
				List<int> result = new List<int>();

                // Parses a comma-separated ID list. Empty pieces are skipped, so "1,,3" gives [1,
                // 3]. A non-numeric piece ends parsing and returns the IDs read so far, so "1,x,3"
                // gives [1]. Surrounding spaces are accepted, so "1, 2" gives [1, 2].
                if (String.IsNullOrEmpty(store?.LoyaltySystemAlternative))
					return result;

				try
				{
					foreach (string s in store.LoyaltySystemAlternative.Split(','))
					{
						if (String.IsNullOrEmpty(s))
							continue;

						result.Add(int.Parse(s));
					}
					return result;
				}
				catch
				{
					return result;
				}
			}
		}

	}
}
