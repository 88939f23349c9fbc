namespace Oblatix.ManicTime.Server.Notifications;

public enum NotificationRecipient
{
	Admin
}

/// <summary>
/// Tells the recipients what happened to a user; here each notification goes to the server's log.
/// </summary>
public class NotificationService(ILogger<NotificationService> logger)
{
	public Task TriggerAllNotifications(int userId, NotificationRecipient recipient, int? teamId, string message, CancellationToken cancellationToken)
	{
		logger.LogInformation("Notification to {Recipient}: user {UserId} was added{Message}", recipient, userId, message == null ? "." : ": " + message);
		return Task.CompletedTask;
	}
}
