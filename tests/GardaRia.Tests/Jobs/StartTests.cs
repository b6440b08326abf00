using Xunit;

namespace GardaRia.Tests.Jobs
{
    /// <summary>
    /// J1: the app's start signed in, after signing in with a name and password (the signed-out start:
    /// SignInTests.Intro_ShowsTheSlidesAndLeadsToLogInAndSignUp).
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void SignedIn_StartsOnTheWebAppAtOnce()
        {
            using (var app = new AppSession("sdk 32"))
            {
                app.SignIn("demo", "demo1234");

                Assert.StartsWith("== GardaRiaPage", app.Screen);
                Assert.Contains($"web: http://{AppSession.Domain}/ ", app.Screen);
                Assert.Contains("Signed in as demo.", app.Screen);

                app.Do("restart");

                Assert.StartsWith("== GardaRiaPage", app.Screen);
                Assert.Contains("Signed in as demo.", app.Screen);
            }
        }
    }
}
