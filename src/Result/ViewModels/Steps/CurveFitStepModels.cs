/*
 * Provides small helpers for the curve-fit result steps. It holds fixed labels for the three
 * standard groupings and a comparer that orders wells by name and tolerates nulls. It also has a
 * bindable wrapper over an EDValue and a model for the save-curve dialog. The wrapper writes
 * changes straight into the wrapped EDValue, and each real change of Value asks its owner for a
 * delayed recalculation. The dialog model edits the name and description of the Curve it is given
 * in place, and reports whether the typed name matches an existing curve's name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class StdCommon
    {
        public const string StdReplicates = "Standard replicates";
        public const string StdAverages = "Standard averages";
        public const string StdUnknowns = "Unknowns";
    }

    public class WellComparer : IComparer<Well>, IComparer
    {
        /// <summary>
        /// Nulls sort first: two nulls are equal, a null x gives -1 and a null y gives 1. Otherwise
        /// names are compared by character code, so "B1" sorts before "a1" and "A10" before "A2".
        /// </summary>
        public static int PureCompare(Well x, Well y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            return x == null ? -1 : y == null ? 1 : string.CompareOrdinal(x.Name, y.Name);
        }

        public int Compare(Well x, Well y)
        {
            return PureCompare(x, y);
        }

        /// <summary>
        /// Arguments that are not Well objects become null through the as cast, so they sort as
        /// nulls.
        /// </summary>
        public int Compare(object x, object y)
        {
            return Compare(x as Well, y as Well);
        }
    }

    public class EdValueModel: INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Handed to the owner's recalculation callback on every real change of Value.
        /// </summary>
        private const int RecalculationDelay = 2500;
        #endregion
        #region Fields

        private Action<int> _requestRecalculation;
        #endregion
        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException when edValue is null; the callback is stored for later
        /// calls from the Value setter.
        /// </summary>
        public EdValueModel(EDValue edValue, Action<int> requestRecalculation)
        {
            _requestRecalculation = requestRecalculation;
            if (edValue == null)
            {
                throw new ArgumentNullException("edValue");
            }
            EdValue = edValue;
        }

        #endregion

        #region Properties

        public EDValue EdValue { get; private set; }

        public int Value
        {
            get
            {
                return EdValue.Value;
            }
            set
            {
                // Setting the same number does nothing, so no notification and no recalculation
                // request follow; Enabled below notifies on change but never requests
                // recalculation.
                if (value != EdValue.Value)
                {
                    EdValue.Value = value;
                    OnPropertyChanged("Value");
                    _requestRecalculation(RecalculationDelay);
                }
            }
        }
        
        public bool Enabled
        {
            get
            {
                return EdValue.Enabled;
            }
            set
            {
                if (value != EdValue.Enabled)
                {
                    EdValue.Enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        #endregion

        #region Methods

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    public class SaveCurveViewModel : ChildWindowViewModelBase<Curve>
    {
        #region Fields

        private readonly IList<Curve> _existingCurves;

        #endregion

        #region Constructors

        /// <summary>
        /// The given curve becomes the accept-callback parameter, so edits to Name and Description
        /// go directly into that Curve instance.
        /// </summary>
        public SaveCurveViewModel(Curve curve, IList<Curve> existingCurves, Action<Curve> acceptAction) : base(acceptAction, Guid.NewGuid())
        {
            _existingCurves = existingCurves;
            AcceptCallBackParameter = curve;
        }

        #endregion

        #region Properties

        public string Title { get { return Brimerel.MIP.UI.SessionModule.Resources.SessionModule.SaveCurve; } }

        public string Name
        {
            get
            {
                return AcceptCallBackParameter.Name;
            }
            set
            {
                if (value != AcceptCallBackParameter.Name)
                {
                    AcceptCallBackParameter.Name = value;
                    OnPropertyChanged(() => Name);
                    // NameExist is computed from Name, so its change is raised as well to refresh
                    // anything bound to it.
                    OnPropertyChanged(() => NameExist);
                }
            }
        }

        public bool NameExist
        {
            get
            {
                return DoesNameExist();
            }
        }

        public string Description
        {
            get
            {
                return AcceptCallBackParameter.Description;
            }
            set
            {
                if (value != AcceptCallBackParameter.Description)
                {
                    // Only leading spaces are removed and trailing ones are kept, so "  abc " is
                    // stored as "abc ".
                    AcceptCallBackParameter.Description = !value.StartsWith(" ") ? value : value.TrimStart(' ');
                    OnPropertyChanged(() => Description);
                }
            }
        }

        #endregion

        /// <summary>
        /// Accept requires a name with at least one non-whitespace character; NameExist plays no
        /// part here, so a duplicate name does not by itself disable accept.
        /// </summary>
        public override bool CanExecuteAcceptCommand() { return !string.IsNullOrWhiteSpace(Name); }

        #region Methods

        /// <summary>
        /// Scans every existing curve with an exact, case-sensitive comparison, so "Curve" and
        /// "curve" count as different names.
        /// </summary>
        private bool DoesNameExist()
        {
            foreach (var item in _existingCurves)
            {
                if (Name == item.Name) return true;
            }
            return false;
        }

        #endregion
    }

}
