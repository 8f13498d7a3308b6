namespace ElveLor.Core
{
    public class Notification
    {
        public Notification(NotificationCode code)
        {
            this.Code = code;
        }

        public NotificationCode Code { get; private set; }
        public string ErrorCode { get; set; }
        public string Arg1 { get; set; }
        public bool BoolValue { get; set; }
    }

    public class NotificationCenter
    {
        #region Delegates/Events

        public delegate void NotificationHandler(Notification notification);
        public event NotificationHandler NotificationReceived;

        #endregion
        #region Fields

        private static NotificationCenter defaultCenter;

        #endregion
        #region Properties & Method
        
        /// <summary>
        /// Created lazily with no lock, so two threads arriving at the same moment could each
        /// create an instance.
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
        public void Register(Notification notification)
        {
            if (this.NotificationReceived != null)
            {
                this.NotificationReceived(notification);
            }
        }

        /// <summary>
        /// Delegate.BeginInvoke only accepts a single target, so it throws when more than one
        /// listener is subscribed. It needs .NET Framework.
        /// </summary>
        public void RegisterAsync(Notification notification)
        {
            if (this.NotificationReceived != null)
            {
                this.NotificationReceived.BeginInvoke(notification, null, null);
            }
        }

        #endregion
    }
}
