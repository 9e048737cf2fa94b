/*
 * A persistent singleton that, once started, registers three message handlers. They forward sound
 * start, stop and init requests to PlatformMethod, passing the JSON payload where one is taken,
 * and answer "1". Init answers "0" without forwarding on platforms other than Android and iOS.
 */
using UnityEngine;
using com.selsatix.phonics.DataBase;

namespace com.selsatix.train {
	public class SingSound : MonoBehaviour
    {
        public static SingSound Instance { get; private set; }

        /// <summary>
        /// Keeps only the first instance; a later copy is destroyed before its Start can register
        /// the handlers a second time.
        /// </summary>
        void Awake()
        {
            if (Instance)
            {
                DestroyImmediate(gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }

        void Start()
        {
            MessageReceiver.Instance.RegisterHandler("SingSound/start", (json) => {
                PlatformMethod.Instance.StartSingSound(json);
                return "1";
            });

            MessageReceiver.Instance.RegisterHandler("SingSound/stop", (json) => {
                PlatformMethod.Instance.StopSingSound();
                return "1";
            });
            MessageReceiver.Instance.RegisterHandler("SingSound/init", (json) => {
                if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    return "0";
                }

                PlatformMethod.Instance.InitSingSound(json);
                return "1";
            });

        }
    }
}
