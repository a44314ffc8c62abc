/*
 * Declares a void handler type taking a sender and plain EventArgs.
 */
using System;

namespace BELLERO.BTM
{
    public delegate void ScanLineLaunchedDelegate(object sender, EventArgs e);
}
