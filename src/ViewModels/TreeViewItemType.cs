namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>
    /// The tree view item type.
    /// </summary>
    public enum TreeViewItemType
    {
        /// <summary>
        /// The node kinds shown in the session tree.
        /// </summary>
        KineticLoop,
        AbsorbanceSpectrum,
        BlankSubtraction,
        BasicCalculation,
        ProtocolRoot,
        SessionRoot
    }
}
