// Stand-in for the ILRuntime interpreter's evaluation stack slot (ILRuntime.Runtime.Stack): numbers are held in
// the slot itself, objects in the managed list mStack at the index the slot holds.
using System.Collections.Generic;

namespace ILRuntime.Runtime.Stack {
    public enum ObjectTypes {
        Null,
        Integer,
        Long,
        Float,
        Double,
        Object,
    }

    public struct StackObject {
        public ObjectTypes ObjectType;
        public int Value;
        public int ValueLow;

        public static unsafe object ToObject(StackObject* esp, Enviorment.AppDomain appdomain, IList<object> mStack) {
            switch (esp->ObjectType) {
                case ObjectTypes.Integer:
                    return esp->Value;
                case ObjectTypes.Long:
                    return *(long*)&esp->Value;
                case ObjectTypes.Float:
                    return *(float*)&esp->Value;
                case ObjectTypes.Double:
                    return *(double*)&esp->Value;
                case ObjectTypes.Object:
                    return mStack[esp->Value];
                default:
                    return null;
            }
        }
    }
}
