/*
 * Single-method callback contract receiving the sender and the argument as untyped objects.
 */
using System;

namespace BELLERO.Events
{
    interface CallbackSimple
    {
        void onCallback(Object _sender, Object _args);

    }
}
