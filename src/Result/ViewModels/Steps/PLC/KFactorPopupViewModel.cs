/*
 * Backs a popup that lets the user pick one K-factor from a list sorted by name. The owner fills
 * the list with UpdateKFactors. When the view assigns SelectedKFactor, the popup closes itself and
 * raises KFactorSelected, which carries the chosen value in a KFactorPopupEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.PLC
{
    public class KFactorPopupEvent : EventArgs
    {
        public KFactorPopupEvent(KFactor kFactor)
        {
            KFactor = kFactor;
        }

        public KFactor KFactor { get; private set; }
    }

    public class KFactorPopupViewModel : ViewModelBase
    {
        public KFactorPopupViewModel(Guid viewId) : base(viewId)
        {
            AvailableKFactors = new ObservableCollection<KFactor>();
        }

        public event EventHandler<KFactorPopupEvent> KFactorSelected;

        public bool IsOpen
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public KFactor SelectedKFactor
        {
            get { return Get<KFactor>(); }
            set
            {
                Set(value);
                OnPropertyChanged(() => SelectedKFactor);
                IsOpen = false;
                // Runs on every assignment, including null or a repeat of the current value, and
                // only after IsOpen has already been set to false.
                KFactorSelected?.Invoke(this, new KFactorPopupEvent(value));
            }
        }

        public ObservableCollection<KFactor> AvailableKFactors { get; private set; }

        public void UpdateKFactors(IList<KFactor> kFactors)
        {
            // OrderBy is stable, so items with equal names keep their input order; for example,
            // names B, A, C become A, B, C. A null list throws ArgumentNullException here.
            var kFactorsOrdered = kFactors.OrderBy(x => x.Name).ToList();
            // A new collection replaces the old one rather than being refilled, so the explicit
            // notification below is what makes bindings pick it up.
            AvailableKFactors = new ObservableCollection<KFactor>(kFactorsOrdered);
            OnPropertyChanged(() => AvailableKFactors);
        }
    }
}
