/*
 * Point colours. None is an alias of LightGrey, and both have value 0.
 */
namespace Brimerel.MIP.UI.SessionModule
{
    public enum PointColors
    {
        LightGrey = 0,
        None = LightGrey,
        Red = 1,
        Green = 2,
        Blue = 3,
    }
}
