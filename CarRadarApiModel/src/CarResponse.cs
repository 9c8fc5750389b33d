/*
 * Wraps the list of cars sent back to a client in one response.
 */
namespace CarRadar.Api.Model {
    using System.Collections.Generic;

    public class CarResponse
    {
        public List<Car> Cars { get; set; }
    }
}
