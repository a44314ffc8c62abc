/*
 * Declares a handler taking a sender and EventArgs that returns a bool.
 */
using System;

namespace BELLERO.Managers.BTM
{
    public delegate bool SaveManager_SaveDoneEvent(Object sender, EventArgs e);

}
