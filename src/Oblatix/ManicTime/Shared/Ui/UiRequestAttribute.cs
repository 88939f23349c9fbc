namespace Oblatix.ManicTime.Shared.Ui;

[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access) : Attribute
{
	public UiRequestAccess Access { get; } = access;
}

public enum UiRequestAccess
{
	Normal
}
