namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

/// <summary>
/// The tag combination lists of the tag combinations plugin; nothing in this source asks it for anything yet.
/// </summary>
public class TagCombinationListDatabase
{
}
