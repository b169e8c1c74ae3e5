namespace FollowerMonitor
{
    /// <summary>
    /// The last size MainPage was laid out at, so that only a turn of the screen renders it again.
    /// </summary>
    public static class DeviceInfo
    {
        private static double width = -1;
        private static double height = -1;

        public static bool IsInitialized() => width >= 0 && height >= 0;

        public static void SetSize(double newWidth, double newHeight)
        {
            width = newWidth;
            height = newHeight;
        }

        public static bool IsOrientationPortrait() => width < height;
    }
}
