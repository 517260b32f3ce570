namespace Brimerel.MIP.UI.App.WpfUI.Common.Behaviours.Parameters
{
    using System.Windows.Input;

    /// <summary>
    /// A key going down or up, sent to a view model's key command.
    /// </summary>
    public class KeyPressParameter
    {
        /// <summary>Gets or sets the key.</summary>
        public Key Key { get; set; }

        /// <summary>Gets or sets whether the key went down.</summary>
        public bool IsDown { get; set; }
    }
}
