// Stands in for the kernel32 event functions (CreateEvent, SetEvent) that 033 calls beside the uEye API; their handles are the stand-in cameras' frame events.
using System;
using System.Runtime.InteropServices;
using System.Threading;

public static unsafe class Module1
{
    /// <summary>
    /// Returns a handle that WaitForSingleObject and SetEvent accept; attributes and name are not
    /// used.
    /// </summary>
    public static void* CreateEvent(void* lpEventAttributes, int bManualReset, int bInitialState, sbyte* lpName)
    {
        var waitHandle = new EventWaitHandle(bInitialState != 0, bManualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset);
        return GCHandle.ToIntPtr(GCHandle.Alloc(waitHandle)).ToPointer();
    }

    /// <summary>
    /// Returns 1 when the event was set, 0 for a handle that is no event.
    /// </summary>
    public static int SetEvent(void* hEvent)
    {
        EventWaitHandle waitHandle = FromHandle(hEvent);
        return waitHandle != null && waitHandle.Set() ? 1 : 0;
    }

    internal static EventWaitHandle FromHandle(void* handle)
    {
        if (handle == null)
        {
            return null;
        }

        try
        {
            return GCHandle.FromIntPtr(new IntPtr(handle)).Target as EventWaitHandle;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }
}
