/*
 * Saves an AssocGlobalMap to a file with BinaryFormatter and loads it back, and supplies small
 * comparison helpers for byte references, transform arrays and object identity. Loading goes
 * through FormatterBinder, which maps each serialized type name onto one of a fixed set of
 * association types and rejects any other. After loading, if the first body map has a BodyMinLabel
 * of zero, every body map's ModelTimeStamp is set to int.MinValue.
 */
namespace Rennetor.ComAddIn.ZalviTia
{
    #region Using directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.IO;

    #endregion

    /// <summary>
    /// Compares by object identity, so two distinct objects whose Equals reports them equal still
    /// count as different keys.
    /// </summary>
    public class ReferenceComparer : IEqualityComparer<object>
    {
        #region IEqualityComparer<object> Members

        public bool Equals(object obj1, object obj2)
        {
            return object.ReferenceEquals(obj1, obj2);
        }

        public int GetHashCode(object obj)
        {
            // Uses the runtime identity hash, ignoring any GetHashCode override, so hashing agrees
            // with ReferenceEquals.
            return RuntimeHelpers.GetHashCode(obj);
        }

        #endregion
    }

    public static class AssocHelper
    {
        public static bool referenceMatches(byte[] ref1, byte[] ref2)
        {
            // Either array being null gives false, so two null references do not match.
            if ((ref1 == null) || (ref2 == null))
                return false;
            if (ref2.Length != ref1.Length)
                return false;
            for (int i = 0; i < ref2.Length; i++)
            {
                if (ref2[i] != ref1[i])
                    return false;
            }
            return true;
        }

        public static bool transformsMatches(double[] trf1, double[] trf2)
        {
            for (int i = 0; i < trf1.Length; ++i)
            {
                if (trf1[i] != trf2[i])
                    return false;
            }
            return true;
        }

        public static void StoreAssocMap(string filename, AssocGlobalMap assocGlobalMap)
        {
            if (!File.Exists(filename))
                File.Delete(filename);
            FileStream store = new FileStream(filename, FileMode.Create);
            BinaryFormatter objBinFormatter = new BinaryFormatter();
            objBinFormatter.Serialize(store, assocGlobalMap);
            store.Close();
        }

        public static AssocGlobalMap GetAssocMap(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            // A missing or zero-length file yields a new empty map instead of being deserialized.
            if (!fi.Exists || fi.Length < 1)
                return new AssocGlobalMap();
            FileStream store = File.OpenRead(filename);
            BinaryFormatter objBinFormatter = new BinaryFormatter();
            objBinFormatter.Binder = new FormatterBinder();
            AssocGlobalMap assocGlobalMap = (AssocGlobalMap)objBinFormatter.Deserialize(store);
            store.Close();

            IEnumerator iterator = assocGlobalMap.GetEnumerator();
            // Only the first body map is inspected, but when its BodyMinLabel is 0 every body map
            // in the map gets the lowest possible timestamp.
            if (iterator.MoveNext() && ((AssocBodyMap)iterator.Current).BodyMinLabel == 0)
            {
                foreach (AssocBodyMap assocBodyMap in assocGlobalMap)
                    assocBodyMap.ModelTimeStamp = int.MinValue;   // invalidate it
            }
            return assocGlobalMap;
        }
    }

    public class FormatterBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Matching is by substring, so the order of checks matters. Generic list names contain
        /// their element type's name, hence the "List" exclusions on the plain types.
        /// PersistentIdList is tested before List because its name also contains "List", so a
        /// PersistentIdList of AssocBodyMap maps to PersistentIdList&lt;AssocBodyMap&gt; and not to
        /// List&lt;AssocBodyMap&gt;.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName.Contains("AssocGlobalMap") && !typeName.Contains("List"))
                return typeof(AssocGlobalMap);
            if (typeName.Contains("AssocEntity") && !typeName.Contains("List"))
                return typeof(AssocEntity);
            if (typeName.Contains("AssocBodyMap") && !typeName.Contains("List"))
                return typeof(AssocBodyMap);

            if (typeName.Contains("PersistentIdList") && typeName.Contains("AssocBodyMap"))
                return typeof(PersistentIdList<AssocBodyMap>);
            if (typeName.Contains("PersistentIdList") && typeName.Contains("AssocEntity"))
                return typeof(PersistentIdList<AssocEntity>);

            if (typeName.Contains("List") && typeName.Contains("AssocBodyMap"))
                return typeof(List<AssocBodyMap>);
            if (typeName.Contains("List") && typeName.Contains("AssocEntity"))
                return typeof(List<AssocEntity>);
            // Any type name not matched above stops deserialization with an exception naming the
            // type and assembly.
            throw new System.Runtime.Serialization.SerializationException(
                "Unexpected type in association map: " + typeName + ", " + assemblyName);
        }
    }
}
