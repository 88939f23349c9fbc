namespace Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;

using Oblatix.ManicTime.Shared.AppSettings;

public static class ProductivityAndCategoriesSettingsExtensions
{
	public static void SetAutomaticCategoriesEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
	{
		updater.Set("automaticCategoryAssignment.enabled", enabled);
	}

	public static void DeleteAutomaticCategories(this IGlobalAppSettingsUpdater updater)
	{
		updater.Set("productivityAndCategories.automaticCategories", null);
	}

	public static void DeleteCustomCategories(this IGlobalAppSettingsUpdater updater)
	{
		updater.Set("productivityAndCategories.customCategories", null);
	}
}
