// Stand-in for the Unity engine (UnityEngine): the Android Java bridge. There is no Java VM: every call is logged
// ("Android: ...") and answers the default value, except that a string answers "" and a Java object answers a new
// AndroidJavaObject standing for it, so chained calls go on. The current activity stands for the lesson launcher's
// host activity: its getLocalClassName() answers "StarterActivity", so the launcher's start params and messages
// reach this bridge (and its log).

namespace UnityEngine
{
    public class AndroidJavaObject : System.IDisposable
    {
        private readonly string _name;

        public AndroidJavaObject(string className, params object[] args)
        {
            _name = className;
            Debug.Log("Android: new " + className + "(" + string.Join(", ", args) + ")");
        }

        internal AndroidJavaObject(string name, bool quiet)
        {
            _name = name;
        }

        public void Call(string methodName, params object[] args) => Log(methodName, args);

        public T Call<T>(string methodName, params object[] args)
        {
            Log(methodName, args);
            if (methodName == "getLocalClassName" && _name.EndsWith(".currentActivity")) return (T)(object)"StarterActivity";
            return Answer<T>(_name + "." + methodName + "()");
        }

        public T GetStatic<T>(string fieldName)
        {
            Debug.Log("Android: " + _name + "." + fieldName);
            return Answer<T>(_name + "." + fieldName);
        }

        public void Dispose()
        {
            Debug.Log("Android: dispose " + _name);
        }

        private void Log(string methodName, object[] args) =>
            Debug.Log("Android: " + _name + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");

        private static T Answer<T>(string name)
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name, true);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
            Debug.Log("Android: class " + className);
        }
    }
}
