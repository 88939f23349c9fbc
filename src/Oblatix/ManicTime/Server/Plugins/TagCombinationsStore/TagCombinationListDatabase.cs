namespace Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;

public class TagCombinationListDatabase
{
}
