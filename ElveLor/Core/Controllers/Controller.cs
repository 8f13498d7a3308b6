/*
 * Declares the controller contract: a SyncFileInfo is queued with a SyncAction through Add,
 * processing runs between Start and Stop, State reports a ControllerState, and progress surfaces
 * through the TaskChanged and Stopped events.
 */
using System;
using System.Security;

using Tracing;
using ElveLor.Core;
using ElveLor.Core.Handlers;
using ElveLor.Core.Hierachy;
using ElveLor.Configuration;


namespace ElveLor.Core.Controllers
{
    public enum ControllerState
    {
        Stopped,

        Started,

        Completed,

        Error
    }

    public delegate void ControllerStateChangedHandler(Object sender);

    interface IController
    {
        event TaskEventHandler TaskChanged;
        event ControllerStateChangedHandler Stopped;

        void Add(SyncFileInfo data, SyncAction action, params Object[] addtionalParams);
        ControllerState State { get; }
        void Start();
        void Stop();
        Boolean IsActionSupported(SyncAction action);
    }
}
