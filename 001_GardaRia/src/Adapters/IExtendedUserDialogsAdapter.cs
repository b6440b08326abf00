/*
 * Extends Acr.UserDialogs with a confirm dialog that returns a string and accepts an optional
 * cancellation token.
 */
using Acr.UserDialogs;
using GardaRia.Models.Dialogs;
using System.Threading;
using System.Threading.Tasks;

namespace GardaRia.Adapters
{
    public interface IExtendedUserDialogsAdapter: IUserDialogs
    {
        Task<string> ConfirmAsync(ExtendedConfirmConfig config, CancellationToken? cancelToken = null);
    }
}
