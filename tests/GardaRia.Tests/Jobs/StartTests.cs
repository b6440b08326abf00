using Xunit;

namespace GardaRia.Tests.Jobs
{
    /// <summary>
    /// J1: the app's start, signed out and signed in, and signing in with a name and password.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void SignedOut_StartsOnTheIntroScreen()
        {
            using (var app = new AppSession())
            {
                Assert.StartsWith("== IntroScreen", app.Screen);
                Assert.Contains("button: Log in", app.Screen);
                Assert.Contains("button: Sign up", app.Screen);
            }
        }

        [Fact]
        public void LogIn_ReachesTheWebAppSignedIn()
        {
            using (var app = new AppSession("sdk 32"))
            {
                app.SignIn("demo", "demo1234");

                Assert.StartsWith("== GardaRiaPage", app.Screen);
                Assert.Contains($"web: http://{AppSession.Domain}/ ", app.Screen);
                Assert.Contains("Signed in as demo.", app.Screen);
            }
        }

        [Fact]
        public void SignedIn_StartsOnTheWebAppAtOnce()
        {
            using (var app = new AppSession("sdk 32"))
            {
                app.SignIn("demo", "demo1234");
                app.Do("restart");

                Assert.StartsWith("== GardaRiaPage", app.Screen);
                Assert.Contains("Signed in as demo.", app.Screen);
            }
        }
    }
}
