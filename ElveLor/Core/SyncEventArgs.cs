/*
 * Event data with a single read-only flag, fixed at construction, that tells subscribers whether
 * to show a notification.
 */
using System;

using ElveLor.Core.Controllers;

namespace ElveLor.Core
{
    public class SyncEventArgs:EventArgs
    {
        bool m_showNotification = false;

        public SyncEventArgs(bool showNotification)
        {
            m_showNotification = showNotification;
        }

        public bool ShowNotification
        {
            get
            {
                return m_showNotification;
            }
        }
    }
}
