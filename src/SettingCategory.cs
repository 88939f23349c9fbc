internal enum SettingCategory
{
    Default,
    Custom
}
