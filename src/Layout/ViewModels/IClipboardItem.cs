/*
 * Contract for items that carry separate, settable copied and cut flags.
 */
namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public interface IClipboardItem
    {
        bool IsCopied { get; set; }

        bool IsCut { get; set; }
    }
}
