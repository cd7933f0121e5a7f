/*
 * A RecentConnection that also carries a settable ICommand named Delete for bindings.
 */
using System.Windows.Input;

namespace JaldeRix
{
  public class RoutedConnectionEndPoint : RecentConnection
  {
    #region Public Properties
    public ICommand Delete { get; set; }
    #endregion Public Properties
  }
}
