// The helpers that lesson scripts call: FileTools, TextureTools (com.selsatix.starter) and Externs (the app).
using System;
using System.IO;
using System.Linq;
using com.selsatix.starter;
using com.selsatix.train;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class ToolsTests
    {
        [Fact]
        public void ZipAndUnzipKeepNonAsciiNames()
        {
            // A unique temporary root per run, so parallel or leftover runs do not collide.
            var root = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N"));
            var src = Path.Combine(root, "src");
            // A folder and a file both named with Chinese characters, to check that names survive
            // the round trip.
            Directory.CreateDirectory(Path.Combine(src, "课程"));
            File.WriteAllText(Path.Combine(src, "课程", "字母.txt"), "abc");
            var zip = Path.Combine(root, "a.zip");

            FileTools.ZipFile(src, zip);
            FileTools.UnzipFile(zip, Path.Combine(root, "out"));

            Assert.Equal("abc", File.ReadAllText(Path.Combine(root, "out", "课程", "字母.txt")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void AppendKeepsTheHigherAlphaPixelAndClearMakesAllTransparent()
        {
            var tex = new Texture2D(2, 1);
            tex.SetPixels32(new[] { new Color32(10, 0, 0, 100), new Color32(20, 0, 0, 200) });
            var drawn = new Texture2D(2, 1);
            drawn.SetPixels32(new[] { new Color32(0, 30, 0, 150), new Color32(0, 40, 0, 150) });
            var target = new RenderTexture(2, 1, 0);
            // Blit fills the render texture with the drawn pixels.
            Graphics.Blit(drawn, target);

            // Per pixel the higher alpha wins: pixel 0 takes the drawn colour (150 over 100),
            // pixel 1 keeps the texture (200 over 150).
            TextureTools.AppendToTexture(target, tex);
            var merged = tex.GetPixels32();
            Assert.Equal(new Color32(0, 30, 0, 150), merged[0]);
            Assert.Equal(new Color32(20, 0, 0, 200), merged[1]);

            TextureTools.ClearTexture(tex);
            // Every pixel becomes fully transparent black.
            Assert.All(tex.GetPixels32(), p => Assert.Equal(new Color32(0, 0, 0, 0), p));
        }

        [Fact]
        public void ExternsShuffleAnchorAndFilterInput()
        {
            var numbers = Enumerable.Range(0, 20).ToArray();
            // Sorting the shuffled array gives back 0 to 19, so no element was lost or duplicated.
            Assert.Equal(Enumerable.Range(0, 20), numbers.Shuffle().OrderBy(n => n));

            var rect = (RectTransform)new GameObject("Anchored").transform;
            // TopRight puts pivot and both anchors at (1,1) and keeps the given offset.
            rect.SetAnchoredPos(SpriteAlignment.TopRight, new Vector2(-5, -6));
            Assert.Equal(Vector2.one, rect.pivot);
            Assert.Equal(Vector2.one, rect.anchorMin);
            Assert.Equal(new Vector2(-5, -6), rect.anchoredPosition);

            // The nickname field's filters, as UserDataWindow sets them.
            var nick = new GameObject("Nick").AddComponent<InputField>();
            nick.LimitEmoji();
            nick.LimitSymbol();
            nick.text = "hi\U0001F600 宝宝#1";
            // The emoji and the space are removed, while Chinese, "#" and digits stay.
            Assert.Equal("hi宝宝#1", nick.text);
            var latin = new GameObject("Latin").AddComponent<InputField>();
            // LimitChinese removes Chinese characters, so "ab你好c" becomes "abc".
            latin.LimitChinese();
            latin.text = "ab你好c";
            Assert.Equal("abc", latin.text);
            // Resets the engine, clearing the objects this test created.
            EngineHost.Reset();
        }
    }
}
