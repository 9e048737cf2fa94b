using System.Runtime.InteropServices;

namespace com.selsatix.starter {
    /// <summary>
    /// Functions exported by the iOS host app. The C# signature and the exported C name must match
    /// the native side exactly; a mismatch only fails when the call is first made on a device.
    /// </summary>
    public static class IosNative {
        [DllImport("__Internal")]
        public static extern string getStartParam(string key);

        [DllImport("__Internal")]
        public static extern string onUnityMessage(string msg);
    }
}
