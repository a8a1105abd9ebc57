/*
 * Represents a bookable area of a store and fills each of the store's zones with its resources for
 * a request. Zones come from the store's ResourcesZone list, which is refreshed with Update(true)
 * only when it is null. The three Get overloads differ in what they fill: the first sets the
 * two-dimensional Matrix, the other two set MatrixList, each through a matching ResourceMatrix.Get
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace RestaurantApp.Model
{
	public class ResourceZone : GenericObject
	{
		public event EventHandler MatrixChanged;

		public long ResourceZoneID { get; set; }

		public long StoreID { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

		public bool AcceptsOverlay { get; set; }

		public string ImagePath{ get; set;}

		public string Name { get; set; }

		public ResourceMatrix[,] Matrix { get; set; }

		public List<RestaurantApp.Model.ResourceMatrix> MatrixList { get; set; }

		/// <summary>
		/// The event is raised with a null sender, so handlers cannot learn from the sender which
		/// zone changed.
		/// </summary>
		internal void OnMatrixChanged(EventArgs eventArgs)
		{
			var handler = MatrixChanged;
			if (handler != null)
				handler(null, eventArgs);
		}

		public static List<ResourceZone> GetZones(StoreObject store)
		{
			if (store.ResourcesZone == null)
				store.Update(true);

			return store.ResourcesZone;
		}

		/// <summary>
		/// Returns the first zone, or null when the store's list is empty.
		/// </summary>
		public static ResourceZone GetZone(StoreObject store)
		{
			if (store.ResourcesZone == null)
				store.Update (true);

			return store.ResourcesZone.FirstOrDefault ();
		}

		public static List<ResourceZone> Get(Manager manager, long storeID, DateTime begin, DateTime end, RestaurantApp.Model.ResourcePeriod period,  bool invertedMatrix = false, bool forStoreOnly = false)
		{
			var zones = GetZones (manager.GetStore (storeID, false));
			
			// Null here means the store still had no zone list after updating.
			if (zones == null)
				return null;
			
			foreach (var zone in zones) {
				zone.Matrix = ResourceMatrix.Get (manager, storeID, zone, begin, end, period, invertedMatrix, forStoreOnly);
			}

			return zones;
		}

		public static List<ResourceZone> Get (Manager manager, long storeID, DateTime startDate, DateTime endDate, bool forStoreOnly = false)
		{
			var zones = GetZones (manager.GetStore (storeID, false));

			if (zones == null)
				return null;

			foreach (var zone in zones) {
				zone.MatrixList = ResourceMatrix.Get (manager, storeID, zone, startDate, endDate, forStoreOnly);
			}

			return zones;
		}

		public static List<ResourceZone> Get (Manager manager, long storeID, RestaurantApp.Model.ResourcePeriod period, ResourceType resourceType, int month)
		{
			var zones = GetZones (manager.GetStore (storeID, false));

			if (zones == null)
				return null;
			
			foreach (var zone in zones) {
				zone.MatrixList = ResourceMatrix.Get(manager, storeID, zone, period, resourceType, month);
			}

			return zones;
		}
	}
}
