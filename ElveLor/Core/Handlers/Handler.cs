/*
 * Declares the handler contract: Do processes one FileChange with optional extra arguments and
 * returns a HandlerErrorCode, while each handler reports its HandlerType and exposes settable
 * Adapter and Controllers properties.
 */
using System;
using System.Collections.Generic;

using ElveLor.Core.Hierachy;
using ElveLor.Core.Controllers;

namespace ElveLor.Core.Handlers
{
    enum HandlerType
    {
        No,

        LocalFileChanged,

        LocalFileCreated,

        LocalFileDeleted,

        LocalFileRenamed,

        LocalFileCopied,

        LocalFileMoved,

        Download
    }

    enum HandlerErrorCode
    {
        Success,

        NeedCreate,

        Unknown
    }

    public delegate void ForceRefreshStatusHandler(Object sender);

    interface IHandler
    {
        HandlerErrorCode Do(FileChange change, params Object[] additional);

        HandlerType HandlerType { get; }

        SyncNodeAdapter Adapter { get; set; }

        List<IController> Controllers { get; set; }
    }
}
