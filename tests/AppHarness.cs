// The app as the player starts it, in this process: the scenes that the player registers, the server stand-in on a
// free loopback port (reached through HttpClient.DefaultProxy), a fresh data folder per start, and the player's
// commands as the phone's touches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Player;
using SelsatixServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    [CollectionDefinition("Engine")]
    public class EngineCollection
    {
    }

    public sealed class AppHarness : IDisposable
    {
        public static readonly WebApplication Server;
        public static ServerState State => ServerApp.State(Server);

        static AppHarness()
        {
            Server = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
            Server.StartAsync().GetAwaiter().GetResult();
            HttpClient.DefaultProxy = new WebProxy(Server.Urls.First());
            Scenes.Register();
            // A type initializer runs once a process (invoking it again does nothing): keep what it left in value fields.
            foreach (var field in new[] { typeof(com.selsatix.train.AppEntry).Assembly, typeof(com.selsatix.starter.Starter).Assembly }.SelectMany(StaticFields))
            {
                if (field.FieldType.IsValueType) Initial[field] = field.GetValue(null);
            }
        }

        private static readonly Dictionary<FieldInfo, object> Initial = new Dictionary<FieldInfo, object>();

        private static IEnumerable<FieldInfo> StaticFields(Assembly assembly) => assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(f => !f.IsLiteral && !f.IsInitOnly);

        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "selsatix-app-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        // A fresh start of the app at its first scene (Logo), or at the one named, as on a new phone.
        public AppHarness(string firstScene = "Logo", RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
        {
            Console.SetOut(_log);
            Commands.Out = _log;
            Restart(firstScene, platform);
        }

        // Stops the app and starts it again on the same data folder, as when the phone reopens it.
        public void Restart(string firstScene = "Logo", RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
        {
            EngineHost.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Fresh(typeof(com.selsatix.train.AppEntry).Assembly);
            Fresh(typeof(com.selsatix.starter.Starter).Assembly);
            Application.platform = platform;
            SceneManager.LoadScene(firstScene);
            EngineHost.Frame();
        }

        // A new process starts with the statics as their initializers leave them: close the store, then reset them.
        private static void Fresh(Assembly assembly)
        {
            if (assembly == typeof(com.selsatix.train.AppEntry).Assembly) com.selsatix.phonics.DataBase.DBUtil.Instance.Dispose();
            foreach (var field in StaticFields(assembly)) field.SetValue(null, Initial.GetValueOrDefault(field));
        }

        public string Log => _log.ToString();

        public string Screen() => Commands.Screen();

        // Runs one player command (touches settle for half a second).
        public void Do(string command) => Assert.True(Commands.Run(command));

        // Runs frames until the screen or the log shows the text.
        public void WaitFor(string text, float seconds = 10)
        {
            Assert.True(EngineHost.RunUntil(() => Screen().Contains(text) || Log.Contains(text), seconds),
                "waited for \"" + text + "\"\n" + Screen() + "\n" + Log);
        }

        // The SMS login from the Login scene: consent, phone, the code the server made, login; a new user then fills in
        // the profile window. Returns with the app showing the window or the main screen.
        public void SignIn(string phone)
        {
            WaitFor("{LoginController}");
            if (Screen().Contains("Public/UserAgreement/")) Do("click Public/UserAgreement/UserAgreementBg/Btns/BtnConfirm");
            Do("click Canvas/Login/Btns/BtnLogin");
            Do("type Canvas/LoginWindow(Clone)/Login/IfPhone " + phone);
            Do("click Canvas/LoginWindow(Clone)/Login/IfCode/BtnSendCode");
            Assert.True(EngineHost.RunUntil(() => State.CodeFor(phone) != null, 10));
            Do("type Canvas/LoginWindow(Clone)/Login/IfCode " + State.CodeFor(phone));
            Do("click Canvas/LoginWindow(Clone)/Login/BtnLogin");
        }

        public void Dispose()
        {
            EngineHost.Reset();
            com.selsatix.phonics.DataBase.DBUtil.Instance.Dispose();
            Application.platform = RuntimePlatform.LinuxPlayer;
            Console.SetOut(_console);
            Commands.Out = _console;
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
