/*
 * Direction keys: In is 1 and Out is 2.
 */
namespace Galdevio.Mobile.GTO.Enumerations
{
    public enum InOutKeys
    {
        In = 1,
        Out = 2
    }
}
