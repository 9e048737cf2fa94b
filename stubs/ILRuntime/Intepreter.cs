// Stand-in for the ILRuntime interpreter's script object and interpreter types (ILRuntime.Runtime.Intepreter):
// a script object wraps the real object created by reflection; the interpreter offers the stack helpers
// that the generated binding handlers call.
using System.Collections.Generic;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Intepreter {
    public class ILTypeInstance {
        public ILTypeInstance(IType type, object instance) {
            Type = type;
            Instance = instance;
        }

        public IType Type { get; }

        /// <summary>The script object itself.</summary>
        public object Instance { get; }
    }

    public unsafe class ILIntepreter {
        public ILIntepreter(Enviorment.AppDomain domain) {
            AppDomain = domain;
        }

        public Enviorment.AppDomain AppDomain { get; }

        public static StackObject* Minus(StackObject* a, int b) {
            return a - b;
        }

        /// <summary>Writes obj into the slot at esp (objects go to mStack, the slot keeps their index) and returns the next slot.</summary>
        public static StackObject* PushObject(StackObject* esp, IList<object> mStack, object obj, bool isBox = false) {
            if (obj == null) {
                esp->ObjectType = ObjectTypes.Null;
                esp->Value = -1;
            } else {
                esp->ObjectType = ObjectTypes.Object;
                esp->Value = mStack.Count;
                mStack.Add(obj);
            }
            esp->ValueLow = 0;
            return esp + 1;
        }

        public void Free(StackObject* esp) {
            esp->ObjectType = ObjectTypes.Null;
            esp->Value = -1;
            esp->ValueLow = 0;
        }
    }
}
