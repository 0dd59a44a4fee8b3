/// <summary>
/// <para>A push notification: its type, its text and its extra data (a Dictionary, e.g. { "RecallType" : 2 })</para>
/// </summary>
public class MNotification
{
    public MNotification(NotificationsManager.NotificationType type, string message, object extraData)
    {
        Type = type;
        Message = message;
        ExtraData = extraData;
    }

    public NotificationsManager.NotificationType Type { get; set; }
    public string Message { get; set; }
    /// <summary>
    /// Stored as given. Readers cast it according to Type.
    /// </summary>
    public object ExtraData { get; set; }
}
