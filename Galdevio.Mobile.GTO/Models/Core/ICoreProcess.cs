/*
 * Internal contract for objects exposing a single Unsubscribe method.
 */
namespace Galdevio.Mobile.GTO.Models.Core
{
    interface ICoreProcess
    {
        void Unsubscribe();
    }
}
