/*
 * Stores and returns an active parameter-list handler, typed only as object.
 */
namespace Rennetor.ComAddIn.ZalviTia
{
    public interface IParameterVersionHandler
    {
        void SetActiveParameterListHandler(object activeSwParameterListHandler);
        object GetParameterListHandler();
    }
}
