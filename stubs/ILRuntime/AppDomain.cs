// Stand-in for the ILRuntime interpreter (ILRuntime.Runtime.Enviorment.AppDomain): instead of interpreting IL,
// it loads the script assemblies with .NET reflection into one load context per AppDomain, so common.dll and
// the lesson dll resolve each other's types and the host's assemblies (UnityEngine, com.selsatix.starter, ...)
// come from the default context. The bindings' Register* calls are recorded; scripts run as compiled code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Intepreter;
using Mono.Cecil.Cil;

namespace ILRuntime.Runtime.Enviorment {
    public class AppDomain {
        // Resolves nothing itself: a name not loaded here falls back to the default context (the host).
        private sealed class ScriptContext : AssemblyLoadContext {
            public ScriptContext() : base("ILRuntime scripts") { }
            protected override Assembly Load(AssemblyName name) => null;
        }

        private readonly ScriptContext context = new ScriptContext();
        private readonly Dictionary<MethodBase, CLRRedirectionDelegate> redirections = new Dictionary<MethodBase, CLRRedirectionDelegate>();
        private readonly Dictionary<FieldInfo, CLRFieldGetterDelegate> fieldGetters = new Dictionary<FieldInfo, CLRFieldGetterDelegate>();
        private readonly Dictionary<FieldInfo, CLRFieldSetterDelegate> fieldSetters = new Dictionary<FieldInfo, CLRFieldSetterDelegate>();
        private readonly Dictionary<Type, Func<int, object>> arrayCreators = new Dictionary<Type, Func<int, object>>();

        public IReadOnlyDictionary<MethodBase, CLRRedirectionDelegate> Redirections => redirections;
        public IReadOnlyDictionary<FieldInfo, CLRFieldGetterDelegate> FieldGetters => fieldGetters;
        public IReadOnlyDictionary<FieldInfo, CLRFieldSetterDelegate> FieldSetters => fieldSetters;
        public IReadOnlyDictionary<Type, Func<int, object>> ArrayCreators => arrayCreators;

        /// <summary>The script assemblies loaded so far, in load order.</summary>
        public IEnumerable<Assembly> Assemblies => context.Assemblies;

        public void LoadAssembly(Stream stream) {
            context.LoadFromStream(stream);
        }

        /// <summary>The symbols (a portable pdb) are handed to the runtime, so stack traces show source lines.</summary>
        public void LoadAssembly(Stream stream, Stream symbol, ISymbolReaderProvider symbolReader) {
            context.LoadFromStream(stream, symbol);
        }

        /// <summary>Creates a script object of the named type with the constructor matching args.</summary>
        public ILTypeInstance Instantiate(string type, object[] args = null) {
            var t = context.Assemblies.Select(a => a.GetType(type)).FirstOrDefault(x => x != null);
            if (t == null) throw new TypeLoadException("Cannot find script type " + type);
            try {
                return new ILTypeInstance(new ILType(t), Activator.CreateInstance(t, args ?? new object[0]));
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public object Invoke(IMethod m, object instance, params object[] p) {
            if (m == null) throw new ArgumentNullException(nameof(m));
            var target = instance is ILTypeInstance il ? il.Instance : instance;
            try {
                return ((CLRMethod)m).MethodInfo.Invoke(m.IsStatic ? null : target, p);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void RegisterCLRMethodRedirection(MethodBase mi, CLRRedirectionDelegate func) {
            if (mi != null) redirections[mi] = func;
        }

        public void RegisterCLRFieldGetter(FieldInfo f, CLRFieldGetterDelegate getter) {
            if (f != null) fieldGetters[f] = getter;
        }

        public void RegisterCLRFieldSetter(FieldInfo f, CLRFieldSetterDelegate setter) {
            if (f != null) fieldSetters[f] = setter;
        }

        public void RegisterCLRCreateArrayInstance(Type t, Func<int, object> createArray) {
            arrayCreators[t] = createArray;
        }
    }

    public unsafe delegate Stack.StackObject* CLRRedirectionDelegate(ILIntepreter intp, Stack.StackObject* esp, IList<object> mStack, CLRMethod method, bool isNewObj);

    public delegate object CLRFieldGetterDelegate(ref object target);

    public delegate void CLRFieldSetterDelegate(ref object target, object value);

    /// <summary>A host object that adapts a script object; the bindings push the script object instead.</summary>
    public interface CrossBindingAdaptorType {
        ILTypeInstance ILInstance { get; }
    }
}
