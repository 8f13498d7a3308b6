/*
 * Notifications carry a fixed code plus optional error details, and a process-wide center hands
 * each one to its subscribed listeners. Listeners subscribe to NotificationReceived. Post calls
 * them directly on the posting thread, while PostAsync queues a call to Post on the thread pool.
 */
namespace ElveLor.Core
{
    public class Notification
    {
        public Notification(NotificationCode code)
        {
            this.Code = code;
        }

        /// <summary>
        /// Code is fixed by the constructor, while the other details can be set after construction.
        /// </summary>
        public NotificationCode Code { get; private set; }
        public string ErrorCode { get; set; }
        public string LocalFullPath { get; set; }
        public bool IsConnectionLost { get; set; }
    }

    public class NotificationCenter
    {
        #region Delegates/Events

        public delegate void NotificationHandler(Notification notification);
        public event NotificationHandler NotificationReceived;

        #endregion
        #region Fields

        private static NotificationCenter defaultCenter = new NotificationCenter();

        #endregion
        #region Properties & Method
        
        /// <summary>
        /// Created with the class, so every thread gets the same instance.
        /// </summary>
        public static NotificationCenter DefaultCenter
        {
            get
            {
                if (defaultCenter == null)
                {
                    defaultCenter = new NotificationCenter();
                }

                return defaultCenter;
            }
        }

        /// <summary>
        /// Runs the listeners synchronously on the caller's thread.
        /// </summary>
        public void Post(Notification notification)
        {
            if (this.NotificationReceived != null)
            {
                // Listeners run in subscription order, so one that throws stops the later ones,
                // and the exception reaches the caller of Post.
                this.NotificationReceived(notification);
            }
        }

        /// <summary>
        /// Runs the listeners on a thread pool thread.
        /// </summary>
        public void PostAsync(Notification notification)
        {
            if (this.NotificationReceived != null)
            {
                // The listener check is repeated inside Post when the work item runs, so the
                // listeners called are those subscribed at that moment.
                System.Threading.ThreadPool.QueueUserWorkItem(state => Post(notification));
            }
        }

        #endregion
    }
}
