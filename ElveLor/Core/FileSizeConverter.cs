namespace ElveLor.Core
{
    public static class FileSizeConverter
    {
        /// <summary>
        /// Binary units; below a GB the figure is a whole number unless withDecimals is set, so
        /// 1536 gives "1 KB" (or "1.50 KB") and 1610612736 gives "1.50 GB".
        /// </summary>
        public static string GetStorageWithUnit(long storage, bool withDecimals)
        {
            string[] units = { "Bytes", "KB", "MB", "GB" };
            int unit = 0;
            decimal value = storage;
            while (unit < units.Length - 1 && value >= 1024)
            {
                value /= 1024;
                unit++;
            }
            if (unit == 0)
                return string.Format("{0} {1}", storage, units[0]);
            if (unit == units.Length - 1 || withDecimals)
                return string.Format("{0} {1}", value.ToString("f2"), units[unit]);
            return string.Format("{0} {1}", decimal.Truncate(value), units[unit]);
        }
    }
}
