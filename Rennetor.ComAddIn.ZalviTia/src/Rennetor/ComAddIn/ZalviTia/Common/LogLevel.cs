/*
 * Defines two log levels, RELEASE and DEBUG; failed translation lookups are logged at DEBUG.
 */
using System.Windows.Forms;

namespace Rennetor.ComAddIn.ZalviTia.Common
{
    public enum LogLevel
    {
        RELEASE, DEBUG
    }
}
