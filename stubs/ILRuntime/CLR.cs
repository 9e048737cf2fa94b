// Stand-in for the ILRuntime interpreter's type and method handles (ILRuntime.CLR.TypeSystem, ILRuntime.CLR.Method)
// and the argument check the bindings call (ILRuntime.CLR.Utils): here they wrap .NET reflection objects.
using System;
using System.Linq;
using System.Reflection;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Intepreter;

namespace ILRuntime.CLR.TypeSystem {
    public interface IType {
        string FullName { get; }
        Type TypeForCLR { get; }
        IMethod GetMethod(string name, int paramCount, bool declaredOnly = false);
    }

    public class ILType : IType {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public ILType(Type type) {
            TypeForCLR = type;
        }

        public string FullName => TypeForCLR.FullName;
        public Type TypeForCLR { get; }

        /// <summary>The first method of that name and parameter count (this type's own before inherited ones), or null.</summary>
        public IMethod GetMethod(string name, int paramCount, bool declaredOnly = false) {
            for (var t = TypeForCLR; t != null; t = declaredOnly ? null : t.BaseType) {
                var m = t.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount);
                if (m != null) return new CLRMethod(m);
            }
            return null;
        }
    }
}

namespace ILRuntime.CLR.Method {
    public interface IMethod {
        string Name { get; }
        int ParameterCount { get; }
        bool IsStatic { get; }
    }

    public class CLRMethod : IMethod {
        public CLRMethod(MethodInfo method) {
            MethodInfo = method;
        }

        public MethodInfo MethodInfo { get; }
        public string Name => MethodInfo.Name;
        public int ParameterCount => MethodInfo.GetParameters().Length;
        public bool IsStatic => MethodInfo.IsStatic;
    }
}

namespace ILRuntime.CLR.Utils {
    public static class Extensions {
        /// <summary>Turns a stack value into an argument of type pt: script objects give their real object,
        /// numbers are converted to pt's numeric type (an int slot holds bools and chars too).</summary>
        public static object CheckCLRTypes(this Type pt, object obj) {
            if (obj == null) return null;
            if (obj is ILTypeInstance il) return il.Instance;
            if (pt.IsEnum && !(obj is Enum)) return Enum.ToObject(pt, obj);
            if (pt == typeof(bool) && obj is int i) return i != 0;
            if (pt.IsPrimitive && obj.GetType() != pt && obj is IConvertible) return Convert.ChangeType(obj, pt);
            return obj;
        }
    }
}
