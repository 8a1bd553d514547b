/*
 * Gets and sets a persistent ID held as a byte array, and a boolean matched flag.
 */
namespace Rennetor.ComAddIn.ZalviTia
{
    public interface IKeyPersistentId
    {
        byte[] GetPersistentId();
        void SetPersistentId(byte[] persistentId);
        bool GetIsMatched();
        void SetIsMatched(bool isMatched);
    }
}
