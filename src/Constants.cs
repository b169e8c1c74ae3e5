namespace FollowerMonitor
{
    /// <summary>
    /// Addresses and keys of the services the app calls. The keys are placeholders.
    /// </summary>
    public static class Constants
    {
        public const string ImageBaseUrl = "https://firebasestorage.googleapis.com/v0/b/sample-app.example/o/number%2F";
        public const string PreviewImageBaseUrl = "https://firebasestorage.googleapis.com/v0/b/sample-app.example/o/preview%2F";

        public static class YouTube
        {
            public const string ApiKey = "YOUR_YOUTUBE_API_KEY";
        }

        public static class Twitch
        {
            public const string ClientId = "YOUR_TWITCH_CLIENT_ID";
        }
    }
}
