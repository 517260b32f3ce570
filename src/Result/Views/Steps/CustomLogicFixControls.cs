using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Brimerel.MIP.UI.SessionModule.Result.Views.Steps
{
    using SessionModule = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    /// <summary>
    /// Fixes one asymptote of a four parameter logistic fit: the fix flag, its automatic flag and its value, bound to
    /// the Fix{Side}, Fix{Side}Auto and Fix{Side}Value members of the curve fit parameters in the data context.
    /// </summary>
    public abstract class CustomLogicFixControl : UserControl
    {
        /// <summary>Whether the curve fit parameters can be edited.</summary>
        public static readonly DependencyProperty IsEnabledForCurveFitProperty = DependencyProperty.Register(
            "IsEnabledForCurveFit", typeof(bool), typeof(CustomLogicFixControl), new PropertyMetadata(true));

        /// <summary>
        /// Builds the fix check box, the automatic check box and the value box of one side.
        /// </summary>
        protected CustomLogicFixControl(string side, string caption)
        {
            var fix = new CheckBox { Content = caption, Margin = new Thickness(0, 2, 6, 2), VerticalAlignment = VerticalAlignment.Center };
            fix.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Fix" + side));
            var automatic = new CheckBox { Content = SessionModule.Automatic, Margin = new Thickness(0, 2, 6, 2), VerticalAlignment = VerticalAlignment.Center };
            automatic.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Fix" + side + "Auto"));
            automatic.SetBinding(IsEnabledProperty, new Binding("Fix" + side));
            var value = new TextBox { Width = 80, VerticalContentAlignment = VerticalAlignment.Center };
            value.SetBinding(TextBox.TextProperty, new Binding("Fix" + side + "Value") { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            value.SetBinding(IsEnabledProperty, new Binding("Fix" + side));
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Children = { fix, automatic, value } };
            panel.SetBinding(IsEnabledProperty, new Binding("IsEnabledForCurveFit") { Source = this });
            this.Content = panel;
        }

        /// <summary>Gets or sets whether the curve fit parameters can be edited.</summary>
        public bool IsEnabledForCurveFit
        {
            get { return (bool)this.GetValue(IsEnabledForCurveFitProperty); }
            set { this.SetValue(IsEnabledForCurveFitProperty, value); }
        }
    }

    /// <summary>Fixes the upper asymptote.</summary>
    public class CustomLogicFixUpperControl : CustomLogicFixControl
    {
        /// <summary>Creates the control for the upper asymptote.</summary>
        public CustomLogicFixUpperControl()
            : base("Upper", SessionModule.FixUpper)
        {
        }
    }

    /// <summary>Fixes the lower asymptote.</summary>
    public class CustomLogicFixLowerControl : CustomLogicFixControl
    {
        /// <summary>Creates the control for the lower asymptote.</summary>
        public CustomLogicFixLowerControl()
            : base("Lower", SessionModule.FixLower)
        {
        }
    }
}
