/*
 * Declares a void handler type taking a sender and plain EventArgs.
 */
using System;

namespace BELLERO.editor
{
    public delegate void LayerChangedEventHandler(object sender, EventArgs e);
}
