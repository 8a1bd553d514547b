/*
 * Enum with exactly two platform values, x86 and x64, and no explicit numbering.
 */
namespace Rennetor.ComAddIn.ZalviTia.Common
{
    public enum CompiledPlatform
    {
        x86,
        x64
    }
}
