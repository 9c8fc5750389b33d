/*
 * Declares a map control that keeps TKCustomMap's behaviour unchanged under its own type.
 */
using TK.CustomMap;

namespace CarRadar
{
    public class FlatTKCustomMap:TKCustomMap
    {
        public FlatTKCustomMap()
        {
        }
    }
}
