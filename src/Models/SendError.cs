/*
 * Collects an error report: app name, error messages, response content and status code as text,
 * social media name and id, and a creation time string.
 */
namespace FollowerMonitor.Models
{
    public class SendError
    {
        public string AppName { get; set; }
        public string ErrorMsg { get; set; }
        public string ResponseErrorMsg { get; set; }
        public string ResponseContent { get; set; }
        public string ResponseStatusCode { get; set; }
        public string SocialMediaName { get; set; }
        public string SocialMediaId { get; set; }
        public string CreatedOn { get; set; }
    }
}
