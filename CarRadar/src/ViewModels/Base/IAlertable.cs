/*
 * Declares a read-only property that exposes an observable collection of alert strings.
 */
using System.Collections.ObjectModel;

namespace CarRadar.ViewModels.Base
{
    public interface IAlertable
    {
        ObservableCollection<string> Alerts { get; }
    }
}
