/*
 * Declares the Rates enumeration, which has no members.
 */
namespace CarRadar.ViewModels
{
    public enum Rates
    {
    }
}
