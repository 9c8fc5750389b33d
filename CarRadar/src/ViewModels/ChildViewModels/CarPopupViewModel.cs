/*
 * Data holder for the car popup, whose string fields start empty rather than null.
 */
namespace CarRadar.ViewModels.ChildViewModels
{
    public class CarPopupViewModel
    {
        public CarPopupViewModel()
        {

        }

        public string ModelName { get; set; } = string.Empty;

        public string Address { get; set; } = string.Empty;

        public double FulePercetage { get; set; }

        public string RangeKm { get; set; } = string.Empty;

        public string VendorName { get; set; } = string.Empty;
    }
}
