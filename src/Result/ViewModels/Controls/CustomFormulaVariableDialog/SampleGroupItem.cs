/*
 * Wraps a SampleGroup with a change-notifying IsSelected flag for a selectable list. ToString
 * shows the group's name, or an empty string when no group is set.
 */
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls.CustomFormulaVariableDialog
{
    public class SampleGroupItem : NotifyBaseClass
    {
        public SampleGroupItem(SampleGroup sg)
        {
            SampleGroup = sg;
        }

        public SampleGroup SampleGroup { get; private set; }

        public bool IsSelected
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public override string ToString()
        {
            // Guards against a null SampleGroup, so the displayed text is never null from this
            // branch.
            if (SampleGroup == null) return string.Empty;
            return SampleGroup.Name;
        }
    }
}
