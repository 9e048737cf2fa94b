/*
 * Single persistent receiver for text commands from the native layer. Awake keeps only the first
 * instance alive across scene loads, builds the command table and creates UnityDB, whose
 * constructor fills that table. onUnityMessage splits each message into a command and an optional
 * payload, looks the command up and returns the handler's string reply. The generic
 * RegisterHandler parses the payload JSON into a bean before the handler sees it.
 */
using System;
using System.Collections.Generic;
using com.selsatix.train;
using LitJson;
using UnityEngine;

namespace com.selsatix.phonics.DataBase
{
    public class MessageReceiver : MonoBehaviour
    {
        public static MessageReceiver Instance { get; private set; }

        private Dictionary<string, Func<string, string>> handlers;
        private UnityDB unityDb;


        void Awake()
        {
            if (Instance)
            {
                DestroyImmediate(gameObject);
                return;
            }

            // Instance and handlers must both be set before UnityDB is constructed, because its
            // constructor registers its handlers through MessageReceiver.Instance.
            Instance = this;
            DontDestroyOnLoad(gameObject);
			
            handlers = new Dictionary<string, Func<string, string>>(30);
            unityDb = new UnityDB();
			Instance.RegisterHandler("updateClassStudyLog", json =>
			{
				MainController.UpdateClassProgress(this, () => MainController.UploadClassStudyLog(this));
				return "1";
			});
        }

        /// <summary>
        /// 收到能力层的消息
        /// </summary>
        /// <param name="msg"></param>
        public string onUnityMessage(string msg)
        {
            if (HttpUtils.Mode != 0) Debug.Log("接收到：" + msg);
            // Splits at the first :: only, so getCoinNum::{json} yields the command and the whole
            // JSON, and a payload that itself contains :: stays intact; a message with no :: gives
            // the handler null.
            var spt = msg.Split(new[] {"::"}, 2, StringSplitOptions.None);
            var cmd = spt[0];
            // Empty or unregistered commands answer null instead of throwing.
            if (Externs.IsEmpty(cmd) || !handlers.ContainsKey(cmd)) return null;
            if (spt.Length < 2) return handlers[cmd](null);
            return handlers[cmd](spt[1]);
        }


        public void RegisterHandler(string cmd, Func<string, string> handler)
        {
            // Registering a command again replaces its earlier handler.
            handlers[cmd] = handler;
        }

        public void RegisterHandler<T>(string cmd, Func<T, string> handler) where T : class
        {
            handlers[cmd] = (json => handler(JsonMapper.ToObject<T>(json)));
        }

        public void UnRegisterHandler(string cmd)
        {
            handlers.Remove(cmd);
        }

        void OnDestroy()
        {
            unityDb = null;
            DBUtil.Instance.Dispose();
        }
    }
}
