/*
 * Holds the state of one results grid column: a calculation data type plus width, grouping, order,
 * visibility and fixed style, each raising change notifications through the base class. The field
 * name and header are derived from the data type, except for Administration columns, which use an
 * assigned name, and columns with an explicit header. Reset puts order, grouping and visibility
 * back to the values given at construction.
 */
using System;
using System.Linq.Expressions;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Grid;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.Domain;
using DevExpress.Xpf.Grid;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    public class ColumnSettings : NotifyBaseClass
    {
        private int _defaultVisibleIndex;
        private string _fieldName;
        private string _header;
        private bool _isVisible = true;

        /// <summary>
        /// The visible index passed here is kept as the default that Reset restores. Reset runs
        /// last, so a new column starts ungrouped and visible at that position.
        /// </summary>
        public ColumnSettings(CalculationDataType dataType, int visibleIndex)
        {
            DataType = dataType;
            _defaultVisibleIndex = visibleIndex;
            Reset();
        }

        public string Name
        {
            get { return FieldName; }
        }

        public CalculationDataType DataType
        {
            get { return Get<CalculationDataType>(); }
            set { Set(value); }
        }

        public double Width
        {
            get { return Get<double>(); }
            set { Set(value); }
        }

        public int GroupIndex
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        public int VisibleIndex
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Backed by its own field rather than the base store, so the notification fires only when
        /// the value actually flips.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(() => IsVisible);
                }
            }
        }

        /// <summary>
        /// Plain auto-property, so assigning it raises no change notification.
        /// </summary>
        public bool UserHidden { get; set; }

        public FixedStyle Fixed
        {
            get { return Get<FixedStyle>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Only Administration columns return the assigned name; any other data type returns its
        /// enum member name and ignores the stored value.
        /// </summary>
        public string FieldName
        {
            get
            {
                if (DataType == CalculationDataType.Administration)
                {
                    return _fieldName;
                }

                return Enum.GetName(typeof (CalculationDataType), DataType);
            }
            set
            {
                _fieldName = value;
                OnPropertyChanged("FieldName");
            }
        }

        /// <summary>
        /// A non-empty assigned header wins; null or empty falls back to the localized text for the
        /// data type.
        /// </summary>
        public string Header
        {
            get
            {
                if (!string.IsNullOrEmpty(_header))
                {
                    return _header;
                }
                return ResultsGridLocalizer.GetLocalizedResultGrid(DataType);
            }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        /// <summary>
        /// GroupIndex -1 marks the column as not grouped. Width and Fixed are left as they are.
        /// </summary>
        public void Reset()
        {
            VisibleIndex = _defaultVisibleIndex;
            GroupIndex = -1;
            IsVisible = true;
        }
    }
}
