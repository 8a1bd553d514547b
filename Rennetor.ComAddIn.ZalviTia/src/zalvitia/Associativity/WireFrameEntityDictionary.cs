/*
 * Groups entities under byte-array keys, keeping a list of entities per key. Keys are compared
 * with ByteArrayComparer rather than by array reference.
 */
using Rennetor.ComAddIn.ZalviTia;
using System.Collections.Generic;
namespace zalvitia.Associativity
{
    public class WireFrameEntityDictionary<T>
    {
        private Dictionary<byte[], List<T>> _EntityDictionary;

        public WireFrameEntityDictionary()
        {
            _EntityDictionary = new Dictionary<byte[], List<T>>(new ByteArrayComparer());
        }

        /// <summary>
        /// The setter can replace the whole dictionary, including its comparer.
        /// </summary>
        public Dictionary<byte[], List<T>> EntityDictionary { get => _EntityDictionary; set => _EntityDictionary = value; }

        public void Add(byte[] entityKey, T entity)
        {
            // The first entity for a key creates its list; later ones are appended, so each key
            // keeps the order of its Add calls.
            if (!_EntityDictionary.ContainsKey(entityKey))
            {
                _EntityDictionary.Add(entityKey, new List<T> { entity });
            }
            else
            {
                _EntityDictionary[entityKey].Add(entity);
            }
        }
    }
}
