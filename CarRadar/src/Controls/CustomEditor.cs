/*
 * Declares an Editor subclass with no members of its own.
 */
using Xamarin.Forms;

namespace CarRadar.Controls
{
    public class CustomEditor : Editor
    {
    }
}
