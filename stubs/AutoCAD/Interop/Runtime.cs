// Stands in for AutoCAD's Autodesk.AutoCAD.Runtime namespace: the attributes AutoCAD reads when it
// loads a plug-in, the extension application interface, AutoCAD's exception and the RX object roots.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Names the class AutoCAD creates when it loads the assembly; null means the class of the
    /// assembly that implements IExtensionApplication.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Registers a method as a command that the user types by name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    /// <summary>One instance per class, so classes compare by reference.</summary>
    public sealed class RXClass
    {
        internal RXClass(Type type) { Type = type; }
        internal Type Type { get; }
    }

    public class RXObject
    {
        private static readonly Dictionary<Type, RXClass> _classes = new Dictionary<Type, RXClass>();

        public static RXClass GetClass(Type type)
        {
            lock (_classes)
            {
                if (!_classes.TryGetValue(type, out RXClass c))
                    _classes[type] = c = new RXClass(type);
                return c;
            }
        }

        /// <summary>Gives back the object behind a pointer that QueryX returned.</summary>
        public static RXObject Create(IntPtr unmanagedPointer, bool autoDelete)
        {
            return (RXObject)GCHandle.FromIntPtr(unmanagedPointer).Target;
        }

        /// <summary>
        /// The protocol extension of the given class for this object, or zero: every entity has the
        /// subentity-id extension, nothing else has one.
        /// </summary>
        public IntPtr QueryX(RXClass protocolClass)
        {
            return protocolClass.Type == typeof(AssocPersSubentityIdPE) && this is Entity ? AssocPersSubentityIdPE.Pointer : IntPtr.Zero;
        }
    }
}
