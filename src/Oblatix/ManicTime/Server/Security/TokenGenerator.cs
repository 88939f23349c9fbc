namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// Makes the tokens of ManicTime users; the admin web site that asks for them is not part of this source.
/// </summary>
public class TokenGenerator
{
}
