/*
 * Provides a MethodInfo that carries only a name given at construction. The Name property returns
 * that name, and every other reflection member returns a fixed value whatever the name is. Invoke
 * runs no code and returns null, and the attribute and parameter queries return null as well.
 */
using System;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Forms;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using SolidWorksTools;
using SolidWorksTools.File;
using Rennetor.LiveLink;
using Rennetor.Bidirectional.Base;
using Rennetor.SWTabControl;
using Settings55.Settings;
using Communication.RennetorInterop;
using Rennetor.LiveLink.SW;

namespace Rennetor.ComAddIn.ZalviTia
{
    public class MethodHandler : MethodInfo
    {
        /// <summary>
        /// Set once by the constructor and never changed afterward; Name returns it unchanged,
        /// including null if null was passed.
        /// </summary>
        string _name;
        public MethodHandler(string name)
        {
            _name = name;
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return null;
        }
        public override bool IsDefined(Type attributeType, bool inherit)
        {
            // Returns true for any attribute type and either inherit flag, even though both
            // GetCustomAttributes overloads return null.
            return true;
        }
        public override ParameterInfo[] GetParameters()
        {
            // Callers get null rather than an empty array, so code that enumerates parameters must
            // check for null first.
            return null;
        }
        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return MethodImplAttributes.CodeTypeMask;
        }
        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture)
        {
            // Ignores the target, flags, binder, arguments and culture; no method body runs.
            return null;
        }
        public override MethodInfo GetBaseDefinition()
        {
            return null;
        }
        public override MemberTypes MemberType
        {
            get
            {
                return MemberTypes.All;
            }
        }
        public override ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            get
            {
                return null;
            }
        }
        public override string Name
        {
            get
            {
                return _name;
            }
        }
        public override Type DeclaringType
        {
            get
            {
                // Always reports SwAddin, while ReflectedType reports MethodHandler itself.
                return typeof(SwAddin);
            }
        }
        public override Type ReflectedType
        {
            get
            {
                return typeof(MethodHandler);
            }
        }
        public override RuntimeMethodHandle MethodHandle
        {
            get
            {
                // A default RuntimeMethodHandle that is not tied to any real method.
                return new RuntimeMethodHandle();
            }
        }
        public override MethodAttributes Attributes
        {
            get
            {
                return MethodAttributes.VtableLayoutMask;
            }
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return null;
        }
    }
}
