/*
 * Forwards start-parameter queries and messages to the native iOS functions on IosNative. Exit
 * runs the configured onReturn callback if one is set. Otherwise it destroys the MainMono object
 * and tells the native side the lesson has quit.
 */
using UnityEngine;

namespace com.selsatix.starter {
    public class IosPlatform : IPlatform {
        public override string GetStartParam(string key) {
            return IosNative.getStartParam(key);
        }

        public override string SendMessage(string msg) {
            Debug.Log($"发送消息到{Application.platform}平台: {msg}");
            return IosNative.onUnityMessage(msg);
        }

        public override void Exit()
        {

            if (Starter.config.onReturn != null)
            {
                Starter.config.onReturn();
            }
            else
            {
                // Object.Destroy takes effect at the end of the frame, so the quit message below
                // is sent while MainMono still exists.
                Object.Destroy(GameObject.Find("MainMono"));
                SendMessage("internal/lesson_quit");
            }
        }
    }
}
