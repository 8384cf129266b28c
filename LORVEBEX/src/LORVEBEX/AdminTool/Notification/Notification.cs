/*
 * One popup entry for GrowlNotifiactions: a title, an image URI and the message.
 */
namespace SetupToolNotification
{
    public class Notification
    {
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string Message { get; set; }
    }
}
