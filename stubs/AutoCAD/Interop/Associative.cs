// Stands in for AutoCAD's associative framework in Autodesk.AutoCAD.DatabaseServices: the network of
// a space, its variables (name, expression, value) with a small expression evaluator, and the
// protocol extension that lists an entity's faces and edges.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public sealed class AssocPersSubentityIdPE : Runtime.RXObject
    {
        internal static readonly IntPtr Pointer = GCHandle.ToIntPtr(GCHandle.Alloc(new AssocPersSubentityIdPE()));

        public SubentityId[] GetAllSubentities(Entity entity, SubentityType subentType)
        {
            int n = (subentType == SubentityType.Face ? entity.Faces : entity.Edges).Count;
            SubentityId[] ids = new SubentityId[n];
            for (int i = 0; i < n; i++)
                ids[i] = new SubentityId(subentType, new IntPtr(i + 1));
            return ids;
        }
    }

    /// <summary>The network of a space (a BlockTableRecord); it holds the variables.</summary>
    public sealed class AssocNetwork : DBObject
    {
        internal readonly List<AssocVariable> Variables = new List<AssocVariable>();

        public static ObjectId GetInstanceFromObject(ObjectId owner, bool createIfDoesNotExist, bool addToTopLevelNetwork, string dictionaryKey)
        {
            BlockTableRecord space = (BlockTableRecord)owner.Object;
            if (space.Network == null && createIfDoesNotExist)
                space.Network = new AssocNetwork();
            return new ObjectId(space.Network);
        }

        public IEnumerable<ObjectId> GetActions => Variables.Select(v => new ObjectId(v)).ToArray();
    }

    public sealed class ResultBuffer
    {
        public ResultBuffer() { }
        internal ResultBuffer(double number) { Number = number; }
        internal double? Number;
    }

    public sealed class AssocVariable : DBObject
    {
        internal AssocNetwork Network;
        internal string Expression;
        internal double Number;

        public string Name { get; internal set; }

        /// <summary>An empty buffer (a failed evaluation) is refused.</summary>
        public ResultBuffer Value
        {
            set
            {
                if (value?.Number == null)
                    throw new Runtime.Exception("eInvalidInput");
                Number = value.Number.Value;
            }
        }

        public void ValidateNameAndExpression(string name, string expression, ref string errorMessage)
        {
            try
            {
                Evaluate(expression);
            }
            catch (System.Exception e)
            {
                errorMessage = e.Message;
            }
        }

        public void SetExpression(string newExpression, string evaluatorId, bool checkForCyclicalDependencies, bool updateDependenciesOnVariable, ref string errorMessage, bool silentMode)
        {
            Expression = newExpression;
        }

        /// <summary>Evaluates the expression; the message is "" on success.</summary>
        public string EvaluateExpression(ref ResultBuffer value)
        {
            try
            {
                value = new ResultBuffer(Evaluate(Expression));
                return "";
            }
            catch (System.Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Arithmetic (+ - * / and brackets) on numbers and on the values of the other variables of
        /// the network, named as they are.
        /// </summary>
        private double Evaluate(string expression)
        {
            string numeric = Regex.Replace(expression, @"[A-Za-z_][A-Za-z0-9_]*", m =>
            {
                AssocVariable v = Network.Variables.FirstOrDefault(x => x.Name == m.Value);
                if (v == null)
                    throw new Runtime.Exception("unknown variable " + m.Value);
                return "(" + v.Number.ToString("R", CultureInfo.InvariantCulture) + ")";
            });
            return Convert.ToDouble(new DataTable().Compute(numeric, null), CultureInfo.InvariantCulture);
        }

        internal override object SaveState() { return new object[] { Expression, Number }; }
        internal override void RestoreState(object state)
        {
            Expression = (string)((object[])state)[0];
            Number = (double)((object[])state)[1];
        }
    }
}
