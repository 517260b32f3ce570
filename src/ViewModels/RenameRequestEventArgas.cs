/*
 * Event data naming one SessionViewModel and whether its data changed.
 */
namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
  public class RenameRequestEventArgas
  {

    /// <summary>
    /// 处于重命名状态的VM
    /// </summary>
    public SessionViewModel VM { get; set; }

    public bool HasChangedData { get; set; }
  }

}
