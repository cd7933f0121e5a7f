using System;
using CommsModel;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using UniversalModel;
using VelriBex;

namespace EVRONO
{
	/// <summary>
	/// The view model for the sensor boxes
	/// </summary>
	public class UnitViewModel : ViewModelBase
	{
		// The communication object for this unit
		private readonly CommsObjectState cos;

		// Master state of unit.
		private bool isMaster;

		// Selection state of unit.
		private bool isSelected;

		// Enabled state of the unit.
		private bool isEnabled;

		// Position of the unit on the canvas.
		private int x;
		private int y;


		/// <summary>
		/// Constructor to create a unit view model for a specific comms object. Since comms object
		/// references are carried through all view models, it acts as a backing reference to the 
		/// communication object as needed
		/// </summary>
		/// <param name="cos">The Comms object to create the view model for</param>
		internal UnitViewModel(CommsObjectState cos)
		{
			// Make sure something is passed
			if (cos == null)
				throw new ArgumentException("Communications object can not be null");

			// The comms object is fixed for the life of this view model; other view models reach
			// the unit through CommsObject.
			this.cos = cos;
			// A null property name tells WPF that every property may have changed, so all bindings
			// read their values again.
			NotifyPropertyChanged(null);
		}

		/// <summary>
		/// Returns the unit's ID number
		/// </summary>
		public string ID
		{
			get
			{
				// The cos null test here never fails, since the constructor rejects null. The ID
				// is read from flash entry 1 and formatted with the invariant culture, so it never
				// gains group separators.
				return this.cos != null ? FlashEntryHelpers.getShort(FlashEntryHelpers.FindFlashEntry(this.cos.FlashEntries, (ushort)Flash_General.GENERAL_COMMS_ID)).ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
			}
		}

		/// <summary>
		/// Returns the unit lens type in the form it should be displayed in the UI
		/// </summary>
		public string Degrees
		{
			get
			{
				var degrees = string.Empty;

				// Any lens value not listed below leaves the text empty, so the UI shows a blank
				// angle and no error.
				switch (this.cos.Lens)
				{					
					case LensType.TRK_LENS_20: degrees = "20"; break;
					case LensType.TRK_LENS_40: degrees = "40"; break;
					case LensType.TRK_LENS_50: degrees = "50"; break;
					case LensType.TRK_LENS_60: degrees = "60"; break;
					case LensType.TRK_LENS_90: degrees = "90"; break;
				}

				return degrees;
			}
		}
		
		/// <summary>
		/// Returns whether the unit is a master or not. Clients can set the unit to be a master
		/// by setting it to true
		/// </summary>
		public bool IsMaster
		{
			get { return this.isMaster; }
			set 
			{ 
				// UnitTypeLetterID is derived from IsMaster, so it needs its own change notice or
				// the UI would keep the old letter.
				SetProperty(ref this.isMaster, value, () => this.IsMaster);
				NotifyPropertyChanged("UnitTypeLetterID");

				// The handler fires on every set, even when the value is unchanged, and it
				// receives the new state with the backing comms object.
				if (MasterStateChangedHandler != null)
					MasterStateChangedHandler(this.isMaster, this.CommsObject);
			}
		}

		/// <summary>
		/// Returns the unit type letter ID as needed by the UI
		/// </summary>
		public string UnitTypeLetterID
		{
			get { return this.IsMaster ? "M" : "N"; }
		}

		/// <summary>
		/// Returns whether the unit is a gazelle unit or not
		/// </summary>
		public bool IsGazelle
		{
			// Only the Gazelle generation gives true; any other generation gives false.
			get { return this.cos.UnitGen == CommsObjectState.UnitGeneration.Gazelle; }
		}

		/// <summary>
		/// Returns whether the unit is currently selected in the UI or not. Clients can set the 
		/// unit to be selected by setting it to true
		/// </summary>
		public bool IsSelected
		{
			get { return this.isSelected; }
			set 
			{ 
				SetProperty(ref this.isSelected, value, () => this.IsSelected);

				// The handler runs after the new value is stored, so it sees the updated
				// IsSelected.
				if (IsSelectedChangedHandler != null)
					IsSelectedChangedHandler(this);
			}
		}

		/// <summary>
		/// Returns whether the unit is enabled or not. Clients can enable it by setting it to true
		/// </summary>
		public bool IsEnabled
		{
			get { return this.isEnabled; }
			set 
			{ 
				SetProperty(ref this.isEnabled, value, () => this.IsEnabled);
			}
		}

		/// <summary>
		/// Returns the X value of the unit on the UI canvas. Clients can change the X location
		/// by setting it.
		/// </summary>
		public int X
		{
			get { return this.x; }
			set { SetProperty(ref this.x, value, () => this.X); }
		}

		/// <summary>
		/// Returns the Y value of the unit on the UI canvas. Clients can change the Y location
		/// by setting it.
		/// </summary>
		public int Y
		{
			get { return this.y; }
			set { SetProperty(ref this.y, value, () => this.Y); }
		}


		internal Action<UnitViewModel> IsSelectedChangedHandler { get; set; }
		internal Action<bool, CommsObjectState> MasterStateChangedHandler { get; set; }

		/// <summary>
		/// Returns the backing communications object for this View Model for use by
		/// other View Models in the system
		/// </summary>
		internal CommsObjectState CommsObject
		{
			get { return this.cos; }
		}
	}
}
