namespace Oblatix.ManicTime.Shared.AppSettings;

public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
	void Set(string key, object value);

	Task CommitAsync(CancellationToken cancellationToken = default);
}
