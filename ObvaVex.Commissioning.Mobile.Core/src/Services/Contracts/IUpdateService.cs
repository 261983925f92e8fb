/*
 * Applies an update file to a mobile workspace while reporting through a loading operation.
 */
using System;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IUpdateService
    {
        /// <summary>
        /// onFinish receives a string when the update ends.
        /// </summary>
        void Update(MobileWorkspace mobileWorkspace, Action<string> onFinish, byte[] file, LoadingOperation operation);
    }
}
