/*
 * Map pins carrying an order, ID, status, display time and pin type, plus a small event payload
 * that wraps a pin with an optional zoom level and an info-window flag. The async Initialize fills
 * a pin from a dynamic table record: it picks the label, address, time and status by pin type,
 * then takes the position from the record's stored coordinates or, when those are missing or zero,
 * from a geocoder lookup on the full address. A geocoded position is written back into the record
 * and, for appointments and incidents, saved through a SQLite transaction. Any failure is rethrown
 * as a MobileProException naming the pin's ID.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using MobileProSqliteTransaction = Ralrivel.MobilePro.Data.MobileProSqliteTransaction;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomMap
{
	/// <summary>
	/// Payload pairing a pin with an optional zoom level; ShowInfoWindow starts as true unless the
	/// sender clears it.
	/// </summary>
	public class CustomMapPinEvent
	{
		#region Properties

		public bool ShowInfoWindow { get; set; } = true;

		#endregion

		#region Fields

		public CustomMapPinV10 CustomMapPinV10;
		public int? ZoomLevel;
		
		#endregion
	}

	public class CustomMapPinV10 : Pin
	{
		#region Fields

		/// <summary>
		/// Order, ID and Status default to an empty string, so an Initialize failure before ID is
		/// assigned reports the ID as ''.
		/// </summary>
		public static readonly BindableProperty OrderProperty =
			BindableProperty.Create(
				"Order",
				typeof(string),
				typeof(String),
				"",
				BindingMode.OneWay);

		public static readonly BindableProperty IDProperty =
			BindableProperty.Create(
				"ID",
				typeof(string),
				typeof(String),
				"",
				BindingMode.OneWay);

		public static readonly BindableProperty StatusProperty =
			BindableProperty.Create(
				"Status",
				typeof(string),
				typeof(String),
				"",
				BindingMode.OneWay);

		public static readonly BindableProperty DisplayDateTimeProperty =
			BindableProperty.Create(
				"DisplayDateTime",
				typeof(string),
				typeof(String),
				null,
				BindingMode.OneWay);

		public static readonly BindableProperty CustomMapPinTypeProperty =
			BindableProperty.Create(
				"CustomMapPinType",
				typeof(CUSTOMMAPPINTYPE),
				typeof(CUSTOMMAPPINTYPE),
				null,
				BindingMode.OneWay);

		#endregion

		#region Properties

		public string Order
		{
			get
			{
				return (string)GetValue(OrderProperty);
			}
			set
			{
				SetValue(OrderProperty, value);
			}
		}

		public string ID
		{
			get
			{
				return (string)GetValue(IDProperty);
			}
			set
			{
				SetValue(IDProperty, value);
			}
		}

		public string Status
		{
			get
			{
				return (string)GetValue(StatusProperty);
			}
			set
			{
				SetValue(StatusProperty, value);
			}
		}

		public string DisplayDateTime
		{
			get
			{
				return (string)GetValue(DisplayDateTimeProperty);
			}
			set
			{
				SetValue(DisplayDateTimeProperty, value);
			}
		}

		public CUSTOMMAPPINTYPE CustomMapPinType
		{
			get
			{
				return (CUSTOMMAPPINTYPE)GetValue(CustomMapPinTypeProperty);
			}
			set
			{
				SetValue(CustomMapPinTypeProperty, value);
			}
		}


		#endregion

		#region Methods

		/// <summary>
		/// Sets type, label and position directly, with no database or geocoder work; ID, Address,
		/// Status and DisplayDateTime keep their current values.
		/// </summary>
		public void Initialize(CUSTOMMAPPINTYPE penmMapPinType, string pstrAddress, Position pmapPosition)
		{
			CustomMapPinType = penmMapPinType;
			Label = pstrAddress;
			Position = pmapPosition;
		}

		public async Task Initialize(CUSTOMMAPPINTYPE penmMapPinType,
			DynamicTableRecordV10 psqlDynamicTableRecordV10)
		{
			CustomMapPinType = penmMapPinType;
			Geocoder xamGeocoder = new Geocoder();
			MobileProSqliteTransaction.MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

			try
			{
				string strLabel;

				// For any other pin type, ID, Label and Address stay unset; the position
				// lookup still runs, but nothing is saved.
				switch (penmMapPinType)
				{
					// The label falls back from CompanyName to CustomerName to a fixed
					// placeholder, taking the first field that is not null.
					case CUSTOMMAPPINTYPE.APPOINTMENT:
						if (!psqlDynamicTableRecordV10["CompanyName"].IsValueNull())
						{
							strLabel = psqlDynamicTableRecordV10["CompanyName"].ValueString;
						}
						else if (!psqlDynamicTableRecordV10["CustomerName"].IsValueNull())
						{
							strLabel = psqlDynamicTableRecordV10["CustomerName"].ValueString;
						}
						else
						{
							strLabel = "(No Company Name)";
						}
						ID = psqlDynamicTableRecordV10["ID"].ValueString;
						Label = strLabel;
						Address = psqlDynamicTableRecordV10["FullAddress"].ValueString;
						// The stored start time is converted to local time before formatting; an
						// empty StartDateTime here lands in the catch below.
						DisplayDateTime = SysUtilsV10.FormatValue(psqlDynamicTableRecordV10["StartDateTime"].ValueDateTime.Value.ToLocalTime(), FieldDataType.DateTime);
						Status = psqlDynamicTableRecordV10["Status"].ValueString;
						break;
					case CUSTOMMAPPINTYPE.INCIDENT:
						ID = psqlDynamicTableRecordV10["IncidentNumber"].ValueInt.ToString();
						// For example, incident number 42 with no customer name gives the label
						// "42 - (No Customer Name)".
						Label = $"{psqlDynamicTableRecordV10["IncidentNumber"].ValueInt.ToString()} - " + (psqlDynamicTableRecordV10["CustomerName"].IsValueNull() ? "(No Customer Name)" : psqlDynamicTableRecordV10["CustomerName"].ValueString);
						Address = psqlDynamicTableRecordV10["FullAddress"].ValueString;
						DisplayDateTime = SysUtilsV10.FormatValue(psqlDynamicTableRecordV10["RequestDateTime"].ValueDateTime.Value.ToLocalTime(), FieldDataType.DateTime);
						Status = psqlDynamicTableRecordV10["Status"].ValueString;
						break;
				}

				// Stored coordinates are used only when both are present and both are non-zero, so
				// a record with latitude 0 and a real longitude is still geocoded.
				if (!psqlDynamicTableRecordV10["Latitude"].IsValueNull() &&
					!psqlDynamicTableRecordV10["Longitude"].IsValueNull() &&
					psqlDynamicTableRecordV10["Latitude"].ValueDouble != 0.0 &&
					psqlDynamicTableRecordV10["Longitude"].ValueDouble != 0.0)
				{
					Position = new Position(
						psqlDynamicTableRecordV10["Latitude"].ValueDouble.Value, 
						psqlDynamicTableRecordV10["Longitude"].ValueDouble.Value);
				}
				else 
				{
					// If the geocoder finds nothing, FirstOrDefault yields the default Position
					// (0, 0), and that is what gets written back and saved.
					Position = (await xamGeocoder.GetPositionsForAddressAsync(
						psqlDynamicTableRecordV10["FullAddress"].ValueString)).FirstOrDefault();
					
					// Writing the coordinates into this record object means a later call with the
					// same record, given non-zero results, takes the stored-coordinate branch and
					// skips geocoding.
					psqlDynamicTableRecordV10["Latitude"].ValueDouble = Position.Latitude;
					psqlDynamicTableRecordV10["Latitude"].OriginalValueDouble = Position.Latitude;
					psqlDynamicTableRecordV10["Latitude"].mblnSyncToRalrivel = false;

					psqlDynamicTableRecordV10["Longitude"].ValueDouble = Position.Longitude;
					psqlDynamicTableRecordV10["Longitude"].OriginalValueDouble = Position.Longitude;
					psqlDynamicTableRecordV10["Longitude"].mblnSyncToRalrivel = false;

					if (penmMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ||
						penmMapPinType == CUSTOMMAPPINTYPE.INCIDENT)
					{
						DynamicTableStoreV10 sqlDynamicTableStoreV10 =
							MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

						// The commit only happens after InsertUpdateDelete returns; if it throws,
						// the finally block below releases the uncommitted transaction.
						sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
						sqlDynamicTableStoreV10.InsertUpdateDelete(
							sqlMobileProSqliteTransactionV10,
							penmMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ? "TimesheetDetail" : "Incident",
							psqlDynamicTableRecordV10, true);
						sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
						MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
					}
				}

				// On iOS only, an exact (0, 0) position is shifted to (0, 0.1); any other
				// position, including latitude 0 with a non-zero longitude, is left as is.
				if (Device.RuntimePlatform == Device.iOS)
				{
					if (Position.Latitude == 0.0)
					{
						if (Position.Longitude == 0.0)
						{
							Position = new Position(0.0, 0.1);
						}
					}
				}
			}
			catch (Exception sysException)
			{
				throw new MobileProException(
					"Unable to initialize Map Pin for ID: '" + ID + "'.", sysException);
			}
			finally
			{
				// Runs on every exit path, including for other pin types or stored coordinates,
				// where the variable is still null.
				MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
			}
		}


		#endregion
	}
}
