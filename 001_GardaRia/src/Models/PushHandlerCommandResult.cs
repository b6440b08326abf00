/*
 * Holds one of two results: a URL to navigate to next, or JavaScript to inject. The private
 * constructor leaves creation to the two factory methods, and each of them sets one value and
 * leaves the other null. A default instance of the struct has neither.
 */
namespace GardaRia.Models
{
    public struct PushHandlerCommandResult
    {
        public string NextUrl { get; }

        public string JavascriptToInject { get; }
            
        /// <summary>
        /// Treats an empty string like null, so FromUrl("") reports no next URL.
        /// </summary>
        public bool HasNextUrl => !string.IsNullOrEmpty(NextUrl);

        public bool HasJavascriptToInject => !string.IsNullOrEmpty(JavascriptToInject);

        private PushHandlerCommandResult(string nextUrl, string javascriptToInject)
        {
            NextUrl = nextUrl;
            JavascriptToInject = javascriptToInject;
        }

        public static PushHandlerCommandResult FromUrl(string nextUrl) =>
            new PushHandlerCommandResult(nextUrl, null);

        public static PushHandlerCommandResult FromJavascript(string javascriptToInject) =>
            new PushHandlerCommandResult(null, javascriptToInject);
    }
}
