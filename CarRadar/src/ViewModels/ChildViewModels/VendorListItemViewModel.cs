/*
 * One vendor's list entry. Switching IsEnabled shows or hides the map pins of that vendor's cars,
 * found through the car and pin lists given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using CarRadar.Api.Model;
using CarRadar.Api.Model.Enums;
using Prism.Mvvm;
using TK.CustomMap;
using Xamarin.Forms;

namespace CarRadar.ViewModels.ChildViewModels
{
    public class VendorListItemViewModel : BindableBase
    {
        private readonly IEnumerable<Car> _cars;
        /// <summary>
        /// These are the caller's own pin objects, and their IsVisible is set in place.
        /// </summary>
        private readonly IEnumerable<TKCustomMapPin> _pins;
        private bool _isEnabled;

        public VendorListItemViewModel(IEnumerable<Car> cars, IEnumerable<TKCustomMapPin> pins)
        {
            _cars = cars;
            _pins = pins;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public Color Color { get; set; }

        public VehicleType VehicleType { get; set; }

        /// <summary>
        /// The vendor's image, named from its id as the pin images are.
        /// </summary>
        public string Tile => $"{Id.Replace("-", "")}.png";

        /// <summary>
        /// A change shows or hides the pins of this vendor's cars.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // SetProperty returns false for an unchanged value, so setting the same value
                // again skips the pin pass.
                if (SetProperty(ref _isEnabled, value))
                    SetPinVisibility();
            }
        }

        public void SetPinVisibility()
        {
            // Cars match when CarRentCompany.Id equals this Id, and pins match when their ID
            // equals a car's PlatesNumber. For example, plates AB1 and CD2 touch only the pins AB1
            // and CD2 and leave other vendors' pins as they are.
            var plates = _cars.Where(c => c.CarRentCompany.Id == Id).Select(c => c.CarType.PlatesNumber).ToList();

            foreach (var pin in _pins.Where(p => plates.Contains(p.ID)))
                pin.IsVisible = IsEnabled;
        }
    }
}
