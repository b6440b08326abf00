/*
 * Walks a signed-out app through the intro, logging in and signing up, using AppSession commands
 * and checking each screen's text, toasts and started intents. Facebook steps depend on the
 * facebook-token device setting: without it authorization fails, and with it the named user signs
 * in or is created. Accounts and trial details come from the test server.
 */
using Xunit;

namespace GardaRia.Tests.Jobs
{
    /// <summary>
    /// J2-J9: the intro, logging in by name and password or Facebook, the forgotten password, the price disclosure
    /// and signing up by email or Facebook.
    /// </summary>
    public class SignInTests
    {
        [Fact]
        public void Intro_ShowsTheSlidesAndLeadsToLogInAndSignUp()
        {
            using (var app = new AppSession())
            {
                Assert.StartsWith("== IntroScreen", app.Screen);
                Assert.Contains("label: Social Media Marketing. / Simplified.", app.Screen);
                Assert.Contains("in seconds with Batch Post.", app.Screen);
                Assert.StartsWith("== LoginScreen", app.Do("tap Log in"));
                app.Do("back");
                Assert.StartsWith("== PriceDisclosureScreen", app.Do("tap Sign up"));
            }
        }

        /// <summary>
        /// The form checks lengths before asking the server, so a three-letter name or password
        /// gets a toast, and only a well-formed pair reaches the server's refusal. Forgot password
        /// opens the reset page in the browser.
        /// </summary>
        [Fact]
        public void LogIn_ChecksTheFormAndShowsARefusal_ForgotPasswordOpensTheBrowser()
        {
            using (var app = new AppSession())
            {
                Assert.Contains("toast: Username must be at least 4 characters", app.SignIn("f_u", "f_pass1"));
                app.Do("type Username = f_user");
                app.Do("type Password = f_p");
                Assert.Contains("toast: Password must be at least 4 characters", app.Do("tap Login"));
                app.Do("type Password = wrong1");
                Assert.Contains("toast: The username or password is incorrect.", app.Do("tap Login"));
                Assert.Contains("act=android.intent.action.VIEW dat=https://www.portal.example/reset", app.Do("tap forgot password?"));
            }
        }

        /// <summary>
        /// The first tap has no Facebook token and fails; after "device facebook-token f-fb-user"
        /// the same tap signs in that token's user, f_user.
        /// </summary>
        [Fact]
        public void FacebookLogIn_IsCancelledWithoutAToken_SignsInWithOne()
        {
            using (var app = new AppSession("sdk 32"))
            {
                app.Do("tap Log in");
                Assert.Contains("toast: Facebook authorization failed.", app.Do("tap Login with Facebook"));
                app.Do("device facebook-token f-fb-user");
                Assert.Contains("Signed in as f_user.", app.Do("tap Login with Facebook"));
            }
        }

        /// <summary>
        /// The trial length and its information link come from the server, so the link uses
        /// AppSession.Domain.
        /// </summary>
        [Fact]
        public void PriceDisclosure_ShowsTheServersTrialAndOpensItsInformation()
        {
            using (var app = new AppSession())
            {
                Assert.Contains("with a 14 day trial", app.Do("tap Sign up"));
                Assert.Contains($"dat=http://{AppSession.Domain}/TrialInfo", app.Do("tap All new accounts come with a 14 day trial to the full feature rich account!"));
            }
        }

        /// <summary>
        /// Skipping Facebook shows the form with a timezone already picked. An empty form fails on
        /// the first name, and a differing confirmation fails before any account is made. Once both
        /// are fixed, creating the account signs in by email.
        /// </summary>
        [Fact]
        public void SignUp_ChecksTheFormAndSignsInTheNewAccount()
        {
            using (var app = new AppSession("sdk 32"))
            {
                app.Do("tap Sign up");
                Assert.Contains("picker: Timezone = (UTC", app.Do("tap Continue without Facebook"));
                Assert.Contains("toast: Please enter your first name", app.Do("tap Create Account"));
                app.Do("type First name = Fay");
                app.Do("type Last name = Ef");
                app.Do("type Email = f_new@example.org");
                app.Do("type Password = f_pass1");
                app.Do("type Confirm Password = f_pass2");
                Assert.Contains("toast: Passwords do not match", app.Do("tap Create Account"));
                app.Do("type Confirm Password = f_pass1");
                app.Do("pick Timezone = (UTC-05:00) Indiana (East)");
                Assert.Contains("Signed in as f_new@example.org.", app.Do("tap Create Account"));
            }
        }

        /// <summary>
        /// The token is given at session start, so after Continue with Facebook only the email is
        /// typed before the account is created and signed in.
        /// </summary>
        [Fact]
        public void FacebookSignUp_CreatesTheAccountAndSignsIn()
        {
            using (var app = new AppSession("sdk 32", "facebook-token f-fb-new"))
            {
                app.Do("tap Sign up");
                app.Do("tap Continue with Facebook");
                app.Do("type Email = f_fb@example.org");
                Assert.Contains("Signed in as f_fb@example.org.", app.Do("tap Create Account"));
            }
        }
    }
}
