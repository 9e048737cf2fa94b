/*
 * Abstract base class and lazy singleton factory for the host-platform bridge. The first Instance
 * access picks UnityPlatform when config.isFromU3d is set, and otherwise the subclass that matches
 * Application.platform. That instance is kept until Dispose clears it.
 */
using UnityEngine;

namespace com.selsatix.starter {
    public abstract class IPlatform {
        private static IPlatform _instance;

        public abstract string GetStartParam(string key);
        public abstract string SendMessage(string msg);

        /// <summary>
        /// The choice is fixed at first access, and later changes to config.isFromU3d have no
        /// effect until Dispose. For example, on Android with isFromU3d false this yields
        /// AndroidPlatform, while on a desktop build it yields EmptyPlatform.
        /// </summary>
        public static IPlatform Instance {
            get {
                if (_instance != null)
                    return _instance;
                
                if (Starter.config.isFromU3d) {
                    _instance = new UnityPlatform();
                    return _instance;
                }
                
                switch (Application.platform) {
                    case RuntimePlatform.Android:
                        _instance = new AndroidPlatform();
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        _instance = new IosPlatform();
                        break;
                    default:
                        _instance = new EmptyPlatform();
                        break;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only AndroidPlatform overrides this, so every other platform reports false.
        /// </summary>
        public virtual bool isMX20() {
            return false;
        }

        public abstract void Exit();

        public virtual void Dispose() {
            _instance = null;
        }
    }
}
