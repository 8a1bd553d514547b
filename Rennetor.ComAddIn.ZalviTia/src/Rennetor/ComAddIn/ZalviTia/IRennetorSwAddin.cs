/*
 * Internal contract to enable or disable the add-in and to add or remove the OpenSaveMph menu
 * item.
 */
namespace Rennetor.ComAddIn.ZalviTia
{
    interface IRennetorSwAddin
    {
        void DisableAddin();
        void EnableAddin();
        void AddOpenSaveMphMenuItem();
        void RemoveOpenSaveMphMenuItem();
    }
}
