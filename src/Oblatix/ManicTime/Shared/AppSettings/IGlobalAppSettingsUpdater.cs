namespace Oblatix.ManicTime.Shared.AppSettings;

public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
	/// <summary>Sets the value under a dotted key; null removes the key.</summary>
	void Set(string key, object value);

	Task CommitAsync(CancellationToken cancellationToken = default);
}
