/*
 * Adds a string extension method, so any key string can be translated through LocalizationHelper's
 * lookup.
 */
namespace Rennetor.ComAddIn.ZalviTia.Common
{
    /// <summary>
    /// "key".Localize() for LocalizationHelper.Localize(key).
    /// </summary>
    public static class LocalizationExtensions
    {
        public static string Localize(this string key)
        {
            return LocalizationHelper.Localize(key);
        }
    }
}
