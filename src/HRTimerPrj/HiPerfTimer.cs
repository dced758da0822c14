/*
 * Declares a parameterless callback delegate type that returns nothing.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;

namespace HRTimerPrj
{
    /// <summary>
    /// Invoking a combined instance calls each target in order.
    /// </summary>
    public delegate void HRHandler();
}
