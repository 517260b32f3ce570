/*
 * Enumerations for layout view models: arithmetic operators, six plate size steps, selection modes
 * and value kinds. Normal and None are aliases of Pipetting, so all three compare equal.
 */
namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public enum Operator
    {
        Add = 0,
        Divide = 1,
        Multiply = 2,
        Subtract = 3
    }

    public enum PlateSize
    {
        XSmall = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
        XLarge = 4,
        XXLarge = 5
    }

    public enum SelectionMode
    {
        Pipetting,
        Selecting,
        Plate,
        Normal = Pipetting,
        None = Pipetting
    }

    public enum ValueType
    {
        Series,
        Values
    }
}
