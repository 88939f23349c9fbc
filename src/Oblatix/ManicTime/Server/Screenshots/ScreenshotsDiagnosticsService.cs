namespace Oblatix.ManicTime.Server.Screenshots;

/// <summary>
/// Diagnostics of the screenshot storage; nothing in this source asks it for anything yet.
/// </summary>
public class ScreenshotsDiagnosticsService
{
}
