using System;
using System.IO;
using com.selsatix.starter;
using Xunit;

namespace Tests
{
    public class ToolsTests
    {
        [Fact]
        public void ZipAndUnzipKeepNonAsciiNames()
        {
            var root = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N"));
            var src = Path.Combine(root, "src");
            Directory.CreateDirectory(Path.Combine(src, "课程"));
            File.WriteAllText(Path.Combine(src, "课程", "字母.txt"), "abc");
            var zip = Path.Combine(root, "a.zip");

            FileTools.ZipFile(src, zip);
            FileTools.UnzipFile(zip, Path.Combine(root, "out"));

            Assert.Equal("abc", File.ReadAllText(Path.Combine(root, "out", "课程", "字母.txt")));
            Directory.Delete(root, true);
        }
    }
}
