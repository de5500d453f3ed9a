/*
 * Turns plain text into cipher text and cipher text back into plain text.
 */
namespace Galdevio.Mobile.GTO.Interfaces
{
    public interface ICryptography
    {
        string Encrypt(string plainText);
        string Decrypt(string cipherText);
    }
}
