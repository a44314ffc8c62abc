/*
 * Declares a void handler type taking a sender and plain EventArgs.
 */
using System;

namespace BELLERO
{
    public delegate void EditorLevelModeChanged(object sender, EventArgs e);
}
