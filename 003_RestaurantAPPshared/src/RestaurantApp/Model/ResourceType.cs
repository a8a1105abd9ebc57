/*
 * Describes a kind of bookable resource and builds lists of them from a store's data. Get loads
 * the store through the manager, filters its types by ID, gives each one the manager and its own
 * periods, and, when a period is passed, keeps only types offering it and marks it selected.
 * Images and ExtraAllowed use the manager set in Get, so they depend on a type that came through
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
	public class ResourceType : GenericObject
	{
		public enum TypeEnum
		{
			Bed = 0x1,
			ChaiseLongue = 0x2,
			Shadow = 0x3,
			Tent = 0x4
		}

		public long ResourceTypeID { get; set; }

		public long CompanyID { get; set;}

		public TypeEnum Type { get; set; }

		public int? Capacity { get; set; }

		public long? ProductID { get; set; }

		public long StoreID { get; set; }

		/// <summary>
		/// Set only in Get; on a type built any other way it is null, and Images then falls into
		/// its catch and returns null.
		/// </summary>
		internal Manager manager { get; set; }

		public List<String> Images
		{
			get
			{
				try
				{
					return manager.GetStore (this.StoreID, false).ResourcesTypeImage.Where (x => x.ResourceTypeID == this.ResourceTypeID).Select (x => x.ImagePath).ToList ();
				} catch (Exception e) {
					return null;
				}
			}
		}
			
		public string Name { get; set; }
		public string Description { get; set; }

		public List<ResourcePeriod> ResourcesPeriod { get; private set; }

		/// <summary>
		/// Joins the store's periods with its type-period rows on period ID, keeps rows for this
		/// type and builds new ResourcePeriod objects whose Price comes from the join row; a period
		/// linked twice to the type appears twice.
		/// </summary>
		private static List<ResourcePeriod> GetPeriods(StoreObject store, long ResourceTypeID)
		{
			return store.ResourcesPeriod
						.Join(
						store.StoreResourcesType,
						p => p.ResourcePeriodID,
						pp => pp.ResourcePeriodID,
						(p, pp) => new { p, pp })
						.Where(a => a.pp.ResourceTypeID == ResourceTypeID)
						.Select(a => new ResourcePeriod
						{
							Description = a.p.Description,
							Name = a.p.Name,
							StartingTime = a.p.StartingTime,
							EndingTime = a.p.EndingTime,
							CompanyID = a.p.CompanyID,
							ResourcePeriodID = a.p.ResourcePeriodID,
							Price = a.pp.Price
						}).ToList<ResourcePeriod>();
		}

		public List<ResourceExtra> ExtraAllowed
		{
			get
			{
				return ResourceExtra.Get(manager, this.StoreID, this.ResourceTypeID);
			
			}
		}

		public static List<ResourceType> Get(Manager manager, long storeID, IEnumerable<long> ids, Model.ResourcePeriod selectedPeridod = null)
		{
			try {
				var store = manager.GetStore (storeID, false);
				// A null ids keeps every type of the store.
				var all = store.ResourcesType.Where (x => ids == null || ids.Contains (x.ResourceTypeID)).ToList ();

				var hasSelectedPeriod = new List<ResourceType> ();

				foreach (var type in all) {
					type.manager = manager;
					type.ResourcesPeriod = GetPeriods (store, type.ResourceTypeID);

					if (selectedPeridod != null) {
						var period = type.ResourcesPeriod.FirstOrDefault (x => x.ResourcePeriodID == selectedPeridod.ResourcePeriodID);
						if (period != null) {
							period.Selected = true;
							hasSelectedPeriod.Add (type);
						}
					}
				}

				// With a period, types lacking it are dropped, so a period that no type offers
				// gives an empty list.
				return selectedPeridod != null ? hasSelectedPeriod : all;
				
			}catch(Exception e)
			{
				return null;
			}
		}
	}
}
