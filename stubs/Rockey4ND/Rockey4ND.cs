// Stand-in for the Rockey4ND USB licence dongle and its vendor library. No dongle can be had here, so
// the key is never found: VerifyUserId() always refuses, and the program goes on with its warning.
using Microsoft.Extensions.Logging;

namespace Leader;

public class Rockey4ND(ILogger<Rockey4ND> logger)
{
    bool _open;

    /// <summary>
    /// Opens the dongle and checks its user id: false, since no dongle is attached.
    /// </summary>
    public bool VerifyUserId()
    {
        _open = false;
        logger.LogDebug("Rockey4ND: no licence dongle found.");
        return _open;
    }

    /// <summary>
    /// Releases the dongle's handle when one was opened.
    /// </summary>
    public void Close() => _open = false;
}
