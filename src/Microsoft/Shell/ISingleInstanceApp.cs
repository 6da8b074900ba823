/*
 * Lets an application accept external command-line arguments and return a bool result.
 */
using System.Collections.Generic;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs( IList<string> args );
    }
}
