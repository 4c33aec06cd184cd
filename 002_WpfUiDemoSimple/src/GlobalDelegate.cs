/*
 * Delegates with trailing ref arguments, so handlers can write values back to the caller.
 */
using System;

internal delegate void EventHandler<T1, T2, T3>(T1 arg1, T2 arg2, ref T3 arg3);
internal delegate void EventHandler<T1, T2, T3, T4>(T1 arg1, T2 arg2, ref T3 arg3, ref T4 arg4);
