// One test a screen job, through the scenes as the player wires them (AppHarness).
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class ScreenJobTests
    {
        [Fact]
        public void J1_SplashUnzipsOncePerBuildThenShowsLoginOrMain()
        {
            using var app = new AppHarness();
            app.WaitFor("{LoginController}");
            Assert.Contains("checkModelForApp", app.Log);
            Assert.Contains("解压：", app.Log);

            app.SignIn("13900000001");
            app.WaitFor("{UserDataWindow}");
            int logged = app.Log.Length;
            app.Restart();
            app.WaitFor("{MainController}");
            Assert.DoesNotContain("解压：", app.Log.Substring(logged));
        }
    }
}
