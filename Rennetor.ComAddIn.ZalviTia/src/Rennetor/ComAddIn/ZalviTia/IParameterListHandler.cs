/*
 * Defines a per-file parameter list keyed by a CAD file path, with calls to read the list and to
 * add or remove one parameter name.
 */
using System.Collections.Generic;

namespace Rennetor.ComAddIn.ZalviTia
{
    public interface IParameterListHandler
    {
        List<string> RetrieveParameterList(string cadPathFileName);
        void AddToParameterList(string cadPathFileName, string parameterName);
        void RemoveFromParameterList(string cadPathFileName, string parameterName);
    }
}
