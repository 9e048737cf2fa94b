// The player's scenes: what Unity's scene files would hold (root objects, their components and serialized
// references, the prefabs those references name and blank art), registered with the engine stand-in.
using System;
using System.Collections.Generic;
using com.selsatix.phonics.DataBase;
using com.selsatix.starter;
using com.selsatix.train;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Scenes
    {
        // The consent line of the login screen and the login window (art text in the real scene).
        public const string ConsentText = "我已阅读并同意<a href=" + WebviewController.UserAgreement + ">《用户协议》</a>和<a href=myhtml/change_app/CourseCenter/html/privacy.html>《隐私政策》</a>";

        public static void Register()
        {
            EngineHost.RegisterScene("Logo", Logo);
            EngineHost.RegisterScene("Login", Login);
            EngineHost.RegisterScene("Loading", Loading);
            EngineHost.RegisterScene("Main", MainScene);
            // Starter holds one root only, a MainMono object, built inactive and activated within
            // the same lambda.
            EngineHost.RegisterScene("Starter", () => Roots(Obj("MainMono", typeof(MainMono))));
        }

        static void Logo()
        {
            var canvas = Canvas();
            // The splash image gets its AspectRatioFitter before Roots activates the canvas, so
            // the fitter is already there when the canvas's components wake.
            canvas.transform.Find("ImgSplash").gameObject.AddComponent<AspectRatioFitter>();
            var receiver = Obj("MessageReceiver", typeof(MessageReceiver));
            // Public outlives the scene (DontDestroyOnLoad in its Start); the web view controller sits on it so it does too.
            var pub = Obj("Public", typeof(Canvas), typeof(CanvasScaler), typeof(Public));
            Child(pub, "WebviewController").AddComponent<WebviewController>();
            var sound = Obj("SoundManager");
            var sm = sound.AddComponent<SoundManager>();
            // The clips are set before Roots activates the sound object, so SoundManager already
            // holds them when it wakes; each is a blank 0.1 s clip (see Clip).
            sm.buttonClip = Clip("button");
            sm.lockedClipGt = Clip("lockedGt");
            sm.lockedClipZh = Clip("lockedZh");
            sm.unPayClipGt = Clip("unPayGt");
            sm.unPayClipZh = Clip("unPayZh");
            // Roots activates in argument order: EventSystem first and AppEntry last, so AppEntry
            // wakes only after every other root of this scene is active.
            Roots(EventSystem(), receiver, pub, sound, Obj("DownloadManager", typeof(DownloadManager)),
                Obj("SingSound", typeof(SingSound)), Obj("FPSDisplay", typeof(FPSDisplay)), canvas, Obj("AppEntry", typeof(AppEntry)));
        }

        static void Login()
        {
            var canvas = Canvas();
            // The controller gets its canvas and both window prefabs while the canvas is still
            // inactive, so these fields are set before its Awake.
            var c = Child(canvas, "Login").AddComponent<LoginController>();
            c.canvas = (RectTransform)canvas.transform;
            c.loginWindowPrefab = Window<LoginWindow>("LoginWindow");
            // UserDataWindowPrefab builds a new prefab on each call, so this one is separate from
            // the side bar's in the Main scene.
            c.userDataWindowPrefab = UserDataWindowPrefab();
            // The consent text goes into both the screen's own line and the login window prefab's
            // line, so the two show the same links.
            canvas.transform.Find("Login/Btns/TxtUserAgreement").GetComponent<HyperlinkText>().text = ConsentText;
            c.loginWindowPrefab.transform.Find("Login/TxtUserAgreement").GetComponent<HyperlinkText>().text = ConsentText;
            Roots(EventSystem(), canvas);
        }

        static void Loading()
        {
            var canvas = Canvas();
            // The range 0 to 1 makes a slider value a fraction of the full bar; the slider is
            // created first so it can be handed to LoadingController below.
            var slider = Child(canvas, "Loading/Slider").AddComponent<Slider>();
            slider.minValue = 0;
            slider.maxValue = 1;
            Child(canvas, "Loading").AddComponent<LoadingController>().slider = slider;
            Roots(canvas);
        }

        static void MainScene()
        {
            var canvas = Canvas();
            var main = Child(canvas, "Main");
            // Layout: tiles in the lower part of the screen; the side bar 1030 wide at the left, its cover over the screen.
            Place(main, Vector2.zero, Vector2.one);
            Place(Child(main, "Bottom"), Vector2.zero, new Vector2(1, 0.65f));
            Place(Child(main, "Bottom/Viewport"), Vector2.zero, Vector2.one);
            // Content is anchored to the viewport's top edge across its width, with its pivot at
            // top centre and size (0,1000): it is as wide as the viewport and 1000 high, hanging
            // down from the top.
            Place(Child(main, "Bottom/Viewport/Content"), Vector2.up, Vector2.one, new Vector2(0.5f, 1), new Vector2(0, 1000));
            var scroll = Child(main, "Bottom").AddComponent<RefreshScrollRect>();
            scroll.content = (RectTransform)Child(main, "Bottom/Viewport/Content").transform;
            scroll.viewport = (RectTransform)Child(main, "Bottom/Viewport").transform;
            // Vertical scrolling only; content and viewport both come from the same Bottom subtree
            // that carries the scroll rect.
            scroll.horizontal = false;
            scroll.icon = Child(main, "Bottom/ImgRefresh").AddComponent<Image>();
            Child(main, "Top/BtnHead/MaskHead/RawHead").AddComponent<RawImage>().texture = Tex("defaultHead");
            var mc = main.AddComponent<MainController>();
            mc.coinWindowPrefab = Window<CoinWindow>("CoinWindow");
            mc.introWindowPrefab = Window<IntroWindow>("IntroWindow");
            mc.levelWindowPrefab = Window<LevelWindow>("LevelWindow");
            mc.dayPrefab = EngineHost.CreatePrefab("Day");
            // Four lesson state sprites; index i in the array holds the sprite named state i.
            mc.lessonStates = new[] { Sprite("state0"), Sprite("state1"), Sprite("state2"), Sprite("state3") };
            var side = Child(canvas, "SideBar");
            // Anchors (0,0)-(0,1) with pivot (0,0.5) pin the bar to the left edge at full height;
            // size (1030,0) makes it 1030 wide, and Place's zero anchored position puts its left
            // edge on the screen's left.
            Place(side, Vector2.zero, Vector2.up, new Vector2(0, 0.5f), new Vector2(1030, 0));
            // Top takes the upper 30% of the bar and Bottom the lower 70%; the two meet at 0.7.
            Place(Child(side, "Top"), new Vector2(0, 0.7f), Vector2.one);
            Place(Child(side, "Bottom"), Vector2.zero, new Vector2(1, 0.7f));
            // The cover is placed like the bar but 1080 wide, so it reaches 50 units past the
            // bar's right edge at 1030.
            Place(Child(side, "RawCover"), Vector2.zero, Vector2.up, new Vector2(0, 0.5f), new Vector2(1080, 0));
            Child(side, "Top/BtnHead/MaskHead/RawHead").AddComponent<RawImage>().texture = Tex("defaultHead");
            var sb = side.AddComponent<SideBarController>();
            sb.userDataWindowPrefab = UserDataWindowPrefab();
            sb.courseWindowPrefab = Window<CourseWindow>("CourseWindow");
            sb.safetyWindowPrefab = Window<SafetyWindow>("SafetyWindow");
            sb.syncWindowPrefab = Window<SyncWindow>("SyncWindow");
            Roots(EventSystem(), canvas);
        }

        static GameObject UserDataWindowPrefab()
        {
            var prefab = Window<UserDataWindow>("UserDataWindow");
            // The camera window prefab is wired into the user data window prefab, so opening the
            // camera window goes through this nested reference.
            prefab.GetComponent<UserDataWindow>().cameraWindowPrefab = Window<CameraWindow>("CameraWindow");
            // Male and female are one choice: both toggles sit in the ToggleGroup object's group.
            var group = Child(prefab, "Scroll View/Viewport/Content/ImgBlank/ToggleGroup").AddComponent<ToggleGroup>();
            // These names must match the toggle children under the ToggleGroup object, since each
            // is found by Find.
            foreach (var name in new[] { "ToggleMale", "ToggleFemale" })
                group.transform.Find(name).GetComponent<Toggle>().group = group;
            return prefab;
        }

        // A window prefab holding its window script; the children its script looks up fill in as it asks.
        static GameObject Window<T>(string name) where T : Component
        {
            var prefab = EngineHost.CreatePrefab(name);
            // Only the window script is added to the prefab; no other component is put on it here.
            prefab.AddComponent<T>();
            return prefab;
        }

        static GameObject Canvas() => Obj("Canvas", typeof(Canvas), typeof(CanvasScaler));

        static GameObject EventSystem() => Obj("EventSystem", typeof(EventSystem));

        // A root built inactive, so its serialized fields are in place before Awake.
        static GameObject Obj(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        static GameObject Child(GameObject parent, string path) => parent.transform.Find(path).gameObject;

        /// <summary>
        /// With the default size of zero, the rect spans exactly its anchor area; the pivot falls
        /// back to the centre and the anchored position is reset to zero, so an earlier placement
        /// does not carry over.
        /// </summary>
        static void Place(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2? pivot = null, Vector2 size = default)
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot ?? new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = Vector2.zero;
        }

        // The roots wake in scene order once all of them are built.
        static void Roots(params GameObject[] roots)
        {
            foreach (var r in roots) r.SetActive(true);
        }

        /// <summary>
        /// A blank 4x4 texture; only its name tells one art piece from another.
        /// </summary>
        static Texture2D Tex(string name) => new Texture2D(4, 4) { name = name };

        static Sprite Sprite(string name)
        {
            // The sprite covers the whole 4x4 texture, with its pivot in the middle.
            var s = UnityEngine.Sprite.Create(Tex(name), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        /// <summary>
        /// 4410 samples at 44100 Hz on one channel, not streamed: a clip 0.1 s long.
        /// </summary>
        static AudioClip Clip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);
    }
}
