/*
 * Receipt validation reply that adds nothing to the inherited error fields.
 */
namespace GardaRia.Models.API
{
    public class ValidateReceiptResponseModel : ErrorResonseModelBase
    {
    }
}
