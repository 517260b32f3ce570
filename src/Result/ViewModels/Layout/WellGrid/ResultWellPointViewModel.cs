/*
 * Holds the bindable state of one grid point in a result well: its rounded value, well-point
 * coordinates, saturation and result flags, and the plate-wide color-scale bounds. Every property
 * is stored through the base Get/Set by name, and ResultWellGridViewModel fills them in when
 * results arrive or when the plate's scale changes.
 */
using System;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.Plate;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.Platform.Domain.General;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout.WellGrid
{
	public class ResultWellPointViewModel : PointViewModel
	{
		public ResultWellPointViewModel(ISelectableGrid container, MultipointResultPlateViewModel plate, WellPoint wellPoint, int index, Guid viewId)
			: base(container: container, wellPoint: wellPoint, index: index, viewId: viewId)
		{
			// The plate is only checked for null here and is not kept by this point.
			if (plate == null)
			{
				throw new ArgumentNullException("plate");
			}
		}

		public double? Value
		{
			get
			{
				return this.Get<double?>("Value");
			}

			set
			{
				this.Set(value, "Value");
			}
		}

		public int WellPointX
		{
			get
			{
				return this.Get<int>("WellPointX");
			}

			set
			{
				this.Set(value, "WellPointX");
			}
		}

		public int WellPointY
		{
			get
			{
				return this.Get<int>("WellPointY");
			}

			set
			{
				this.Set(value, "WellPointY");
			}
		}

		public bool IsSaturated
		{
			get
			{
				return this.Get<bool>("IsSaturated");
			}

			set
			{
				this.Set(value, "IsSaturated");
			}
		}

		public bool HasResult
		{
			get
			{
				return this.Get<bool>("HasResult");
			}

			set
			{
				this.Set(value, "HasResult");
			}
		}

		/// <summary>
		/// Together with MaxValue, this holds the plate-wide range the Value is placed in, not the
		/// range of this point alone.
		/// </summary>
		public double MinValue
		{
			get
			{
				return this.Get<double>("MinValue");
			}

			set
			{
				this.Set(value, "MinValue");
			}
		}

		public double MaxValue
		{
			get
			{
				return this.Get<double>("MaxValue");
			}

			set
			{
				this.Set(value, "MaxValue");
			}
		}

		/// <summary>
		/// Both bounds are assigned through their setters, one after the other.
		/// </summary>
		public void UpdateMinAndMaxValues(double min, double max)
		{
			this.MinValue = min;
			this.MaxValue = max;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
