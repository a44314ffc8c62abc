/*
 * Declares a void handler type taking a sender and plain EventArgs.
 */
using System;

namespace BELLERO.UI
{
    public delegate void OnInputCanceled(object sender, EventArgs e);
}
