namespace Oblatix.ManicTime.Shared.Ui;

/// <summary>
/// Marks a request that the UI sends to the UI request endpoint by its name, and who may send it.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access) : Attribute
{
	public UiRequestAccess Access { get; } = access;
}

public enum UiRequestAccess
{
	/// <summary>Signed-in users only.</summary>
	Normal
}
