namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;

    /// <summary>
    /// Holds the application's current theme name.
    /// </summary>
    public class ThemeObject
    {
        private static readonly ThemeObject Default = new ThemeObject();

        private string theme = "Office2010Blue";

        /// <summary>
        /// Raised when the theme changes.
        /// </summary>
        public event EventHandler ThemeChanged;

        /// <summary>
        /// Gets the application-wide instance.
        /// </summary>
        public static ThemeObject DefaultInstance
        {
            get { return Default; }
        }

        /// <summary>
        /// Gets or sets the theme name.
        /// </summary>
        public string Theme
        {
            get
            {
                return this.theme;
            }

            set
            {
                if (this.theme != value)
                {
                    this.theme = value;
                    var handler = this.ThemeChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
