/*
 * Fallback platform for runs with no native host. Start parameters are always empty strings and
 * messages are only logged. Exit prefers the configured onReturn callback, and otherwise stops
 * editor play mode or quits the player.
 */
using System;
using UnityEngine;

namespace com.selsatix.starter {
    public class EmptyPlatform : IPlatform {
        public override string GetStartParam(string key) {
            return "";
        }

        public override string SendMessage(string msg) {
            Debug.Log($"发送消息到{Application.platform}平台: {msg}");
            return null;
        }

        public override void Exit() {

            if (Starter.config.onReturn != null)
            {
                Starter.config.onReturn();
            }
            else
            {
                if (Application.isEditor)
                {
                    // Play mode is stopped by reflection on
                    // UnityEditor.EditorApplication.isPlaying, so this runtime code needs no
                    // reference to the editor assembly. The return skips Application.Quit, which
                    // does nothing in the editor.
                    Type engineType = Type.GetType("UnityEditor.EditorApplication,UnityEditor");
                    engineType.GetProperty("isPlaying").SetValue(null, false);
                    return;
                }
                Application.Quit();
            }
            
        }
    }
}
