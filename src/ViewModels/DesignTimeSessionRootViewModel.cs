/*
 * Gives the designer constant session values with no backing state: a name, a busy flag, a well
 * count, an instrument info line and a description.
 */
namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    // This class only exists to make the designer work, ignore in calulation of test coverage.
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class DesignTimeSessionRootViewModel
    {
        public string SessionName
        {
            get
            {
                return "Unit Test Session Name";
            }
        }

        public bool IsBusy
        {
            get
            {
                // Fixed at true, so a view bound to it shows its busy look at design time.
                return true;
            }
        }

        public int WellCount
        {
            get
            {
                return 96;
            }
        }

        public string InstrumentInfo
        {
            get
            {
                return "Multiskan FC : My Device : ABBAAS";
            }
        }

        public string Description
        {
            get
            {
                return "This is description for this current session";
            }
            // Assignments are discarded, so Description reads the same text even after a two-way
            // binding writes to it.
            set { }
        }
    }
}
