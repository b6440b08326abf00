/*
 * Sends a support email, suppresses the next review prompt, or asks when appropriate.
 */
using System.Threading.Tasks;

namespace GardaRia.Services
{
    public interface IAppFeedbackService
    {
        Task<bool> SendSupportEmail();
        void DoNotAskForReviewNextTime();

        Task AskForReviewIfAppropriateAsync();
    }
}
