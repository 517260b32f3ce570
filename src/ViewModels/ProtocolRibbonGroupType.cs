/*
 * Groups for the protocol ribbon. Each member carries a Description attribute whose text here
 * matches the member name exactly; reading it takes reflection on the enum field.
 */
namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    using System.ComponentModel;

    /// <summary>
    /// The protocol ribbon group type.
    /// </summary>
    public enum ProtocolRibbonGroupType
    {
        [Description("Absorbance")]
        Absorbance,

        [Description("Fluorescence")]
        Fluorescence,

        [Description("Luminescence")]
        Luminescence,

        [Description("Alpha")]
        Alpha,

        [Description("TRF")]
        TRF,

        [Description("Control")]
        Control,

        [Description("Actions")]
        Actions,

        [Description("Execute")]
        Execute,
    }
}
