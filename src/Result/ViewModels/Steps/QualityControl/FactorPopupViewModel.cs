using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    /// <summary>
    /// Common view model for selecting a X factor or Y factor.
    /// </summary>
    public abstract class FactorPopupViewModel : QCRulePropertyPopupViewModel<string>
    {
        /// <summary>
        /// Symbol shown for the each-sample expression, keyed by its display text.
        /// </summary>
        private static Dictionary<string, string> _expressionMap = new Dictionary<string, string>()
                    {
                        {Reader_Domain.EachSample, QualityControlExtensionMethods.ExpressionAllSamples},
                    };

        /// <summary>
        /// Maps the text shown in the list to the factor stored in the rule, e.g. "S1 *" to "[S1
        /// SET]".
        /// </summary>
        private Dictionary<string, string> _displayedSymbolFactorMap = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FactorPopupViewModel"/> class.
        /// </summary>
        public FactorPopupViewModel(Guid viewId)
            : base(viewId)
        {
        }

        public string Factor
        {
            get { return Get<string>(); }
            set 
            {
                Set(value);
                OnPropertyChanged(() => SelectedSymbol);
            }
        }
        public ObservableCollection<string> Symbols { get; private set; }
        public string SelectedSymbol
        {
            get 
            {
                // A factor with no matching display text gives null, so nothing is selected in the
                // list.
                var kvp = _displayedSymbolFactorMap.FirstOrDefault(x => x.Value == Factor);
                if (!string.IsNullOrEmpty(kvp.Key))
                    return kvp.Key;
                else
                    return null;
            }
            set 
            {
                // An unknown or empty symbol clears the factor to an empty string rather than
                // keeping the old one.
                Factor = !string.IsNullOrEmpty(value) && _displayedSymbolFactorMap.Keys.Contains(value) ? _displayedSymbolFactorMap[value] : string.Empty;
                OnPropertyChanged("SelectedSymbol");
            }
        }

        public override void Update(QCItem item, QualityControlStepViewModel stepViewModel)
        {
            base.Update(item, stepViewModel);
            // Factor is set before the symbol map is rebuilt, so SelectedSymbol is raised again at
            // the end of UpdateSymbols.
            Factor = GetRulePropertyValue(item);
            UpdateSymbols(item, stepViewModel.PlateLayout);
        }

        protected override void OnClosed(bool accept)
        {
            if (accept)
                RaiseValueChanged(Factor);
        }

        /// <summary>
        /// See overload.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="layout"></param>
        protected virtual void UpdateSymbols(QCItem item, PlateLayout layout)
        {
            UpdateSymbols(layout, true, true, true);
        }

        /// <summary>
        /// Updates the symbols list from the samples on the plate.
        /// This should be called when the popup is shown.
        /// </summary>
        /// <param name="layout">the well layout of the plate.</param>
        /// <param name="addSampleAllReplicates">add sample names with all replicates/no average (e.g. the symbol value will be [NAME SET] </param>
        /// <param name="addSampleAverage">add sample names with average value of all replicates/no average (e.g. the symbol value will be [NAME] </param>
        /// <param name="addExpressions">add the expressions  (e.g. each sample) to the list</param>
        protected void UpdateSymbols(PlateLayout layout, bool addSampleAllReplicates, bool addSampleAverage, bool addExpressions)
        {
            // With no layout the old map and symbols are left as they were.
            if (layout == null)
            {
                return;
            }

            List<Sample> samples = layout.GetAllSamples(true);

            _displayedSymbolFactorMap.Clear();
            foreach (var s in samples.OrderBy(x => x.Name).ToList())
            {
                if (addSampleAverage)
                {
                    // Two samples with the same name would make Add throw on a duplicate key.
                    _displayedSymbolFactorMap.Add(s.Name, string.Format("[{0}]", s.Name));
                }

                if (addSampleAllReplicates)
                {
                    _displayedSymbolFactorMap.Add(string.Format("{0} *", s.Name), string.Format("[{0} SET]", s.Name));
                }
            }
            
            // Symbols is built from the sample keys before the expressions are added, so the
            // expressions can be put at the top.
            Symbols = new ObservableCollection<string>(_displayedSymbolFactorMap.Keys);

            if (addExpressions)
            {
                foreach (var ex in _expressionMap)
                {
                    _displayedSymbolFactorMap[ex.Key] = ex.Value;
                    // Inserting at 0 puts each expression above the samples, in reverse order of
                    // the map.
                    Symbols.Insert(0, ex.Key);
                }
            }

            OnPropertyChanged(() => Symbols);
            OnPropertyChanged(() => SelectedSymbol);
        }
    }
}
