namespace Oblatix.ManicTime.Server.Notifications;

public enum NotificationRecipient
{
	Admin
}

public class NotificationService(ILogger<NotificationService> logger)
{
	public Task TriggerAllNotifications(int userId, NotificationRecipient recipient, int? teamId, string message, CancellationToken cancellationToken)
	{
		logger.LogInformation("Notification to {Recipient}: user {UserId} was added{Message}", recipient, userId, message == null ? "." : ": " + message);
		return Task.CompletedTask;
	}
}
