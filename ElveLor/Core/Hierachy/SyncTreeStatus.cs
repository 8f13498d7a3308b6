/*
 * Lists the three overall states a sync tree reports: synchronized, in progress, or in error.
 */
using Tracing;
using ElveLor.Core.Controllers;
using ElveLor.Core.Hierachy;

namespace ElveLor.Core.Hierachy
{
    public enum SyncTreeStatus
    {
        // finish up
        Synchronized,

        // Checking...
        SyncInProgress,

        // Error
        Error
    }
}
