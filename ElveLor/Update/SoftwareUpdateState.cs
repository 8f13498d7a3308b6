/*
 * Lists the possible outcomes of a software update check and declares a callback that reports one
 * outcome with an exception.
 */
using System;

namespace ElveLor.Update
{
    #region SoftwareUpdateState enumerator.
    /// <summary>
    /// This enumerator indicate the states for software updating.
    /// </summary>
    public enum SoftwareUpdateState
    {
        FoundInLocal,
        FoundOnWeb,
        NoUpdate,
        NoInternet,
        DownloadFailed,
        ErrorWhenCheckingUpdate
    }
    #endregion

    #region SoftwareUpdateState evnet delegate.
    /// <summary>
    /// Handlers receive the outcome state and an exception argument together in one call.
    /// </summary>
    public delegate void SoftwareUpdateEventHandler(object sender, SoftwareUpdateState state, Exception ex);
    #endregion
}
