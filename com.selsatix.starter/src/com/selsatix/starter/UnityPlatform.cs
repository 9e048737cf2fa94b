/*
 * Platform bridge used when the starter runs inside another Unity project. The constructor finds
 * the MessageReceiver scene object and uses reflection to get its component and that component's
 * onUnityMessage(string) method. SendMessage invokes that method and returns its result as a
 * string. Start parameters come from the config's others dictionary, with an empty string for any
 * unknown key.
 */
using System.Reflection;
using UnityEngine;

namespace com.selsatix.starter {
    public class UnityPlatform : IPlatform {
        private readonly object messageReceiver;
        private readonly MethodInfo methodOnMsg;
        private readonly object[] oneParam;

        public UnityPlatform() {
            var receiverObject = GameObject.Find("MessageReceiver");
            // The type is resolved by its assembly-qualified name in Assembly-CSharp, so this
            // assembly needs no compile-time reference to it.
            var receiverType = System.Type.GetType("com.selsatix.phonics.DataBase.MessageReceiver, Assembly-CSharp");
            messageReceiver = receiverObject.GetComponent(receiverType);
            methodOnMsg = receiverType.GetMethod("onUnityMessage", new[] {typeof(string)});
            oneParam = new object[1];
        }
        
        public override string GetStartParam(string key) {
            var others = Starter.config.others;
            if (others.ContainsKey(key)) return others[key];
            return "";
        }

        public override string SendMessage(string msg) {
            oneParam[0] = msg;
            // A null result from the receiver is returned as null rather than calling ToString on
            // it.
            return methodOnMsg.Invoke(messageReceiver, oneParam)?.ToString();
        }

        public override void Exit()
        {

            if (Starter.config.onReturn != null)
            {
                Starter.config.onReturn();
            }
            else
            {
                // Without an onReturn callback, the quit is reported to the host through its
                // message receiver.
                SendMessage("internal/lesson_quit");
            }
            
        }
    }
}
