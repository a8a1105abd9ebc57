/*
 * Holds client resource reservations and their detail lines, read and changed through REST
 * endpoints under api/resource via the manager's http client. Each static method builds a request
 * path with a query string, then calls getRestResponse for reads or postRestResponse for changes,
 * and turns the JSON reply into model objects with Utils.Deserialize. Read methods return null
 * when anything throws, and bool methods return false, so callers see failures only through those
 * values. Date fields stay as server strings and are parsed again each time an Obj property is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace RestaurantApp.Model
{
	public class ResourceReservation 
	{
		public long ResourceReservationID { get; set; }
		public string MinDate { get; set; }
		public string MaxDate { get; set; }
		/// <summary>
		/// DateTime.Parse runs on every read with the current culture and throws if MinDate is null
		/// or not a date.
		/// </summary>
		public DateTime MinDateObj { get { return DateTime.Parse(this.MinDate); } }
		public DateTime MaxDateObj { get { return DateTime.Parse(this.MaxDate); } }
		public double Total { get; set; }
		public long StoreID { get; set; }
		public string StoreImage { get; set; }
		public string StoreName { get; set; }
		public List<ResourceReservationDetail> Details { get; set; }

		/// <summary>
		/// With sinceDate, the start parameter is appended in the sortable "s" form
		/// (yyyy-MM-ddTHH:mm:ss); without it the server picks the range.
		/// </summary>
		public static List<ResourceReservation> GetClientReservations (Manager manager, DateTime? sinceDate = null)
		{
			var reservationList = new List<ResourceReservation> ();
			var request = "api/resource/GetClientReservations";

			if (sinceDate.HasValue) {
				request += "?start=" + sinceDate.Value.ToString("s");
			}

			try {
				var result = manager.http.getRestResponse (request);

				// A reply of exactly "[]" returns the empty list made above without deserializing.
				if (result == "[]")
					return reservationList;

				return Utils.Deserialize<List<ResourceReservation>> (result);
			} catch (Exception e) {
				return null;
			}
		}

		/// <summary>
		/// The endpoint replies with a list, so only its first element is returned, or null when
		/// the reply is "[]" or the list is empty.
		/// </summary>
		public static ResourceReservation GetResourceReservation (Manager manager, long resourceReservationID)
		{
			var request = "api/resource/GetReservation?resourceReservationID=" + resourceReservationID.ToString();

			try
			{
				var result = manager.http.getRestResponse (request);

				if (result == "[]")
					return null;

				return Utils.Deserialize<List<ResourceReservation>> (result).FirstOrDefault ();
			} catch (Exception e)
			{
				return null;
			}
		}

		/// <summary>
		/// The date is sent as yyyy-MM-dd, so its time part is dropped and the request covers the
		/// whole day.
		/// </summary>
		public static List<PendingReservation> GetPendingReservations(Manager manager, DateTime date, long storeId, long zoneId)
		{
			var list = new List<PendingReservation> ();
			var request = "api/resource/GetPendingReservations?storeId=" + storeId.ToString() + "&zoneId=" + zoneId.ToString() + "&date=" + date.ToString ("yyyy-MM-dd");
			try {
				var result = manager.http.getRestResponse (request);
				
				if (result == "[]")
					return list;

				return Utils.Deserialize<List<PendingReservation>> (result);

			} catch (Exception e)
			{
				return null;
			}
		}


		/// <summary>
		/// Confirms through a POST with no body; true means only that postRestResponse did not
		/// throw, as its reply is not read.
		/// </summary>
		public static bool ConfirmResourceReservation (Manager manager, long resourceReservationID)
		{
			NewReservationDetail result = new NewReservationDetail ();

			var request = "api/resource/ConfirmResourceReservation?resourceReservationID=" + resourceReservationID.ToString ();

			try {
				manager.http.postRestResponse (request, null, false);
				return true;
			} catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Same POST pattern and true/false rule as ConfirmResourceReservation, against the cancel
		/// endpoint.
		/// </summary>
		public static bool CancelResourceReservation (Manager manager, long resourceReservationID)
		{
			NewReservationDetail result = new NewReservationDetail ();

			var request = "api/resource/CancelResourceReservation?resourceReservationID=" + resourceReservationID.ToString ();

			try {
				manager.http.postRestResponse (request, null, false);
				return true;
			} catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Both days are sent as yyyy-MM-dd; there is no "[]" check, so the reply is always
		/// deserialized as one ResourceDashboard.
		/// </summary>
		public static ResourceDashboard GetDashboard (Manager manager, long zoneId, DateTime begin, DateTime end)
		{
			var request = "api/resource/GetReservationsDashboard?zoneId=" + zoneId.ToString () + "&start=" + begin.ToString ("yyyy-MM-dd") + "&end=" + end.ToString ("yyyy-MM-dd") ;

			try {
				return Utils.Deserialize<ResourceDashboard> (manager.http.getRestResponse (request));
			} catch (Exception e) {
				return null;
			}
		}
	}

	/// <summary>
	/// Per-resource-type row of the dashboard, listed in ResourceDashboard.Details.
	/// </summary>
	public class Detail
	{
		public long ResourceTypeId { get; set; }

		public string Name { get; set; }

		public int TotalOfSeats { get; set; }

		public double MaxValue { get; set; }

		public int Stock { get; set; }

		public double SoldSeats { get; set; }

		public double SoldValue { get; set; }

		public float OcupationPercent { get; set; }

	}

	/// <summary>
	/// Dashboard total for one payment method, listed in ResourceDashboard.PaymentMethods.
	/// </summary>
	public class PaymentMethod
	{
		public int MethodID { get; set; }

		public string MethodName { get; set; }

		public double Total { get; set; }

	}

	/// <summary>
	/// Deserialized reply of GetDashboard: overall indexes and amount plus per-type rows and
	/// per-payment-method totals.
	/// </summary>
	public class ResourceDashboard
	{
		public double TotalOccupationIndex { get; set; }

		public double BilledAmountIndex { get; set; }

		public double BilledAmount { get; set; }

		public List<Detail> Details { get; set; }

		public List<PaymentMethod> PaymentMethods { get; set; }
	}

	/// <summary>
	/// One reservation line as returned by GetReservationDetail, with client contact, zone, period
	/// and chosen extras.
	/// </summary>
	public class NewReservationDetail
	{
		public long ResourceMatrixID { get; set; }
		public long ResourceReservationDetailID { get; set; }
		public string MatrixLabel { get; set; }
		public int StatusID { get; set; }
		public string Name { get; set; }
		public string PhoneNumber { get; set; }
		public long ResourceReservationID { get; set; }
		public long ResourceZoneID { get; set; }
		public string StoreName { get; set; }
		public string ResourceName { get; set; }
		public string Date { get; set; }
		/// <summary>
		/// Parses Date on each read and throws if it is null or not a date.
		/// </summary>
		public DateTime DateT { get { return DateTime.Parse(Date); } }
		public string PeriodName { get; set; }
		public List<ResourceReservationDetailExtra> Extras { get; set; }
	}
	/// <summary>
	/// One line of a reservation, tying a matrix cell and a period to start and end times and a
	/// value; ResourceReservation.Details holds these.
	/// </summary>
	public class ResourceReservationDetail
	{
		
		public long ResourceReservationDetailID { get; set; }
		public long ResourceReservationID { get; set; }
		public long ResourceMatrixID { get; set; }
		public long ResourcePeriodID { get; set; }
		public string StartingDateTime { get; set; }
		public string EndingDateTime { get; set; }
		public DateTime StartingDateTimeObj { get { return DateTime.Parse(this.StartingDateTime); } }
		public DateTime EndingDateTimeObj { get { return DateTime.Parse(this.EndingDateTime); } }
		public int StatusID { get; set; }
		public decimal Value { get; set; }
		public string MatrixLabel { get; set; }
		public string PeriodName { get; set; }
		public long ResourceTypeID { get; set; }
		public string ResourceTypeName { get; set; }
		public ResourceType.TypeEnum Type { get; set; }
		public string ClientName { get; set; }

		/// <summary>
		/// Returns a NewReservationDetail rather than this class; any exception, including a failed
		/// request, gives null.
		/// </summary>
		public static NewReservationDetail GetReservationDetail(Manager manager, long resourceReservationDetailID)
		{
			NewReservationDetail result = new NewReservationDetail ();

			var request = "api/resource/GetReservationDetail?resourceReservationDetailID=" + resourceReservationDetailID.ToString ();

			try {
				return Utils.Deserialize<NewReservationDetail> (manager.http.getRestResponse (request));
			} catch (Exception e) {
				return null;
			}
		}

		/// <summary>
		/// Cancels one line by ID through a POST with no body; true means only that the call did
		/// not throw.
		/// </summary>
		public static bool CancelResourceReservationDetail(Manager manager, long resourceReservationDetailID)
		{
			NewReservationDetail result = new NewReservationDetail ();
			
			var request = "api/resource/CancelResourceReservationDetail?resourceReservationDetailID=" + resourceReservationDetailID.ToString ();

			try
			{
				manager.http.postRestResponse (request, null, false);
				return true;
			} catch (Exception e) {
				return false;
			}
		}

		/// <summary>
		/// Moves a line to another matrix cell by sending both IDs in the query string; same
		/// true/false rule as the other POST methods.
		/// </summary>
		public static bool ChangeResourceReservationDetail (Manager manager, long resourceReservationDetailID, long resourceMatrixId)
		{
			NewReservationDetail result = new NewReservationDetail ();
			
			var request = "api/resource/ChangeResourceReservationDetail?resourceReservationDetailID=" + resourceReservationDetailID.ToString () + "&resourceMatrixId=" + resourceMatrixId.ToString ();

			try
			{
				manager.http.postRestResponse (request, null, false);
				return true;
			} catch (Exception e) {
				return false;
			}
		}
	}

	/// <summary>
	/// Extra item on a reservation line, with quantity and value, listed in
	/// NewReservationDetail.Extras.
	/// </summary>
	public class ResourceReservationDetailExtra
	{
		public long ResourceReservationDetailExtraID { get; set; }
		public long ResourceReservationDetailID { get; set; }
		public long ResourceTypeID { get; set; }
		public int Quantity { get; set; }
		public decimal Value { get; set; }
		public string Name { get; set; }

	}
}
