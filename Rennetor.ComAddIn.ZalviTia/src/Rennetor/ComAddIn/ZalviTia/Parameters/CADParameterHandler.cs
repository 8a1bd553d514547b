/*
 * Keeps two lists of parameter names per CAD file path: the current list and the list recorded as
 * loaded. Callers add, remove, replace, copy and clear these lists by path. The Retrieve methods
 * create and register an empty list on the first request for a path, and they return the stored
 * list object itself, so later edits through the handler show up in a list a caller already holds.
 * Static and instance helpers also format numbers with invariant culture and split a Windows-style
 * path into file name and extension.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rennetor.ComAddIn.ZalviTia.Common;
using System.Globalization;
namespace Rennetor.ComAddIn.ZalviTia.Parameters {
    /// <summary>
    /// Specifies an interface for holding the list of parameters and hold a copy of the used list
    /// </summary>
    public class CADParameterHandler : IParameterListHandler {

        /// <summary>
        /// Current parameter names, keyed by full CAD path.
        /// </summary>
        protected Dictionary<string, List<string>> _ParameterListDictionary;
        /// <summary>
        /// Names recorded as loaded, keyed by full CAD path, kept apart from the current list.
        /// </summary>
        protected Dictionary<string, List<string>> _LoadedParameterListDictionary;

        public CADParameterHandler() {
            _ParameterListDictionary = new Dictionary<string, List<string>>();
            _LoadedParameterListDictionary = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Compares in order, so the same names in a different order count as unequal.
        /// </summary>
        public bool ParameterListEquals(List<string> list1, List<string> list2) {
            if (list1.Count != list2.Count) {
                return false;
            }

            int count = list1.Count;
            for (int i = 0 ; i < count; i++) {
                if (list1[i] != list2[i]) {
                    return false;
                }
            }
            return true;
        }

        public void CopyParameterList(string oldPathFileName, string newPathFileName) {

            // With no source list, the target gets an empty list. Add throws if the target path is
            // already registered.
            if(!this._ParameterListDictionary.ContainsKey(oldPathFileName)) {
                this._ParameterListDictionary.Add(newPathFileName, new List<string>());
                return;
            }
            
            // Any existing target is replaced by an independent copy, so later edits to one path
            // do not affect the other.
            if(this._ParameterListDictionary.ContainsKey(newPathFileName)) {
                this._ParameterListDictionary.Remove(newPathFileName);
            }

            this._ParameterListDictionary.Add(newPathFileName, new List<string>(this._ParameterListDictionary[oldPathFileName]));
        }

        public void SaveParameterNameList(List<string> newParameterList, string cadPathFileName) {

            if (!this._ParameterListDictionary.ContainsKey(cadPathFileName)) {
                // A new path stores the caller's list object itself, not a copy.
                this._ParameterListDictionary.Add(cadPathFileName, newParameterList);
                return;
            }

            // Clearing and refilling in place keeps references handed out by RetrieveParameterList
            // valid. The new names are copied first, so passing the stored list itself keeps them.
            List<string> newNames = new List<string>(newParameterList);
            this._ParameterListDictionary[cadPathFileName].Clear();
            this._ParameterListDictionary[cadPathFileName].AddRange(newNames);
        }

        public void SaveLoadedParameterNameList(List<string> newParameterList, string cadPathFileName) {

            if (!this._LoadedParameterListDictionary.ContainsKey(cadPathFileName)) {
                // As above, a new path keeps the caller's list by reference.
                this._LoadedParameterListDictionary.Add(cadPathFileName, newParameterList);
                return;
            }

            this._LoadedParameterListDictionary[cadPathFileName].Clear();
            this._LoadedParameterListDictionary[cadPathFileName].AddRange(newParameterList);
        }


        public void AddToParameterList(string cadPathFileName, string parameterName) {

            if (!this._ParameterListDictionary.ContainsKey(cadPathFileName)) {
                List<string> parameterList = new List<string>();
                parameterList.Add(parameterName);

                this._ParameterListDictionary.Add(cadPathFileName, parameterList);
                return;
            }

            // Duplicate names are ignored, so each list holds a name only once, in insertion
            // order.
            if (!this._ParameterListDictionary[cadPathFileName].Contains(parameterName)) {
                this._ParameterListDictionary[cadPathFileName].Add(parameterName);
            }
        }

        public void AddToLoadedParameterList(string cadPathFileName, string parameterName) {

            if (!this._LoadedParameterListDictionary.ContainsKey(cadPathFileName)) {
                List<string> parameterList = new List<string>();
                parameterList.Add(parameterName);

                this._LoadedParameterListDictionary.Add(cadPathFileName, parameterList);
                return;
            }

            if (!this._LoadedParameterListDictionary[cadPathFileName].Contains(parameterName)) {
                this._LoadedParameterListDictionary[cadPathFileName].Add(parameterName);
            }
        }

        public void RemoveFromParameterList(string cadPathFileName, string parameterName) {
            // An unknown path is a no-op. List.Remove drops only the first match.
            if (this._ParameterListDictionary.ContainsKey(cadPathFileName) && this._ParameterListDictionary[cadPathFileName] != null) {
                this._ParameterListDictionary[cadPathFileName].Remove(parameterName);
            }
        }

        public List<string> RetrieveParameterList(string cadPathFileName) {

            List<string> list = new List<string>();

            // Registering the empty list means later adds for this path go into the same instance
            // the caller received.
            if (!this._ParameterListDictionary.ContainsKey(cadPathFileName)) {
                this._ParameterListDictionary.Add(cadPathFileName, list);
                return list;
            }

            list = this._ParameterListDictionary[cadPathFileName];   
            return list;
        }

        public List<string> RetrieveLoadedParameterList(string cadPathFileName) {

            if (!this._LoadedParameterListDictionary.ContainsKey(cadPathFileName)) {
                List<string> list = new List<string>();

                this._LoadedParameterListDictionary.Add(cadPathFileName, list);
                return list;
            }

            return this._LoadedParameterListDictionary[cadPathFileName];
        }

        /// <summary>
        /// Builds a custom format of "0." followed by as many optional digits as the precision.
        /// With the default of 2 this is "{0:0.##}", so 3.14159 gives "3.14", 2.5 gives "2.5" and
        /// 2.0 gives "2". Invariant culture always uses "." as the separator.
        /// </summary>
        public static string CreateValueString(double value, int precision = 2) {
            string formatString = "{0:0.";

            for (int i = 0 ; i < precision; i++) {
                formatString += "#";
            }
            formatString += "}";

            return String.Format(CultureInfo.InvariantCulture.NumberFormat, formatString, value);
        }

        public string GetFullCADFileName(string pathFileName) {

            string ext;
            string cadFileName = this.GetCADFileName(pathFileName, out ext);

            // A path without a backslash gives an empty name, so "part.sldprt" returns ".sldprt".
            return cadFileName + "." + ext;
        }

        /// <summary>
        /// Takes the text between the last backslash and the last dot: "C:\\parts\\bracket.sldprt"
        /// gives "bracket" with ext "sldprt". When there is no dot, ext is the whole path, because
        /// Substring(0) is used.
        /// </summary>
        public string GetCADFileName(string pathFileName, out string ext) {   

            string cadFileName = "";
            int slashLocation = pathFileName.LastIndexOf("\\");
            int dotLocation = pathFileName.LastIndexOf(".");

            if (slashLocation != -1 && dotLocation != -1) {
                cadFileName = pathFileName.Substring(slashLocation + 1 ,dotLocation - slashLocation - 1);
            }

            ext = pathFileName.Substring(dotLocation + 1);

            return cadFileName;
        }

        public void ClearParameterList(string pathFileName) {

            if (this._ParameterListDictionary.ContainsKey(pathFileName)) {
                // The list is emptied before it is removed, so a caller still holding it from
                // RetrieveParameterList sees it as empty.
                _ParameterListDictionary[pathFileName].Clear();
                this._ParameterListDictionary.Remove(pathFileName);
            }
        }

        public void ClearLoadedParameterList(string pathFileName) {

            if (this._LoadedParameterListDictionary.ContainsKey(pathFileName)) {
                // The list is emptied before removal for the same reason, affecting holders of
                // RetrieveLoadedParameterList results.
                _LoadedParameterListDictionary[pathFileName].Clear();
                this._LoadedParameterListDictionary.Remove(pathFileName);
            }
        }
    }
}
