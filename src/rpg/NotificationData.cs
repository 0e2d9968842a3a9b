
/*
 * Carries the text and icon choice for one notification; iconType stays Default when the text-only
 * or parameterless constructor is used.
 */
namespace rpg
{
    public class NotificationData
    {
        public enum IconType
        {
            Default = 0,
            Task = 1
        }

        public string text;
        public IconType iconType;

        public NotificationData() { }
        public NotificationData(string _text)
        {
            text = _text;
        }
        public NotificationData(string _text, IconType _iconType)
        {
            text = _text;
            iconType = _iconType;
        }
    }
}
