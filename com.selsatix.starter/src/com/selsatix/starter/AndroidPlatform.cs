/*
 * Bridges the starter to the Android host activity through Unity's Java interop. The constructor
 * caches the current activity once, and the query and message calls pass a single string argument
 * to methods on that activity. Those calls return null unless the activity's local class name ends
 * in "StarterActivity", so an activity without that name never receives them.
 */
using UnityEngine;

namespace com.selsatix.starter {
    public class AndroidPlatform : IPlatform {
        /// <summary>
        /// One-slot argument array shared by GetStartParam and SendMessage and overwritten on each
        /// call, so no array is allocated per call.
        /// </summary>
        private readonly object[] oneParams;

        private readonly AndroidJavaObject mActivity;

        private readonly bool isStartActivity;

        public AndroidPlatform() {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            mActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            string localClassName = mActivity.Call<string>("getLocalClassName");
            // Checked only once here; the activity is not checked again on later calls.
            isStartActivity = localClassName.EndsWith("StarterActivity");
            oneParams = new object[1];
            jc.Dispose();
        }
        
        public override string GetStartParam(string key) {
            if (!isStartActivity) return null;
            oneParams[0] = key;
            return mActivity.Call<string>("getBundleValue", oneParams);
        }

        public override string SendMessage(string msg) {
            if (!isStartActivity) return null;
            oneParams[0] = msg;
            return mActivity.Call<string>("onUnityMessage", oneParams);
        }

        public override void Exit() {
            Application.Quit();
        }

        public override bool isMX20() {
            // Reads Build.DISPLAY again on every call, with no caching, and reports true only when
            // that string starts with "MX20".
            var buildJC = new AndroidJavaClass("android.os.Build");
            string display = buildJC.GetStatic<string>("DISPLAY");
            buildJC.Dispose();
            return display.StartsWith("MX20");
        }
    }
}
