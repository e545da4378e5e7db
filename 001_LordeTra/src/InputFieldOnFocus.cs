/*
 * Shows the Windows touch keyboard (TabTip) when the attached UI element is clicked, doing the
 * waiting on a background thread so Unity's main thread never sleeps. COM interop declarations
 * expose two things: ITipInvocation, created through UIHostNoLaunch, to toggle the keyboard, and
 * IFrameworkInputPane, to read the keyboard pane's screen rectangle. Each click aborts any earlier
 * thread and starts DelayOpen on a new one. OnDestroy aborts the thread and clears the shared
 * openThread field, which also ends DelayOpen's loop condition.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine.EventSystems;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Security;

public partial class InputFieldOnFocus : MonoBehaviour, IPointerClickHandler
{
    /*先声明系统的接口接口,在dll中的方法已知*/
    #region
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("37c994e7-432b-4834-a2f7-dce1f13b834b")]
    interface ITipInvocation
    {
        /// <summary>
        /// Flips the keyboard between shown and hidden. Show passes the desktop window handle as
        /// the owner.
        /// </summary>
        void Toggle(IntPtr hwnd);
    }

    /// <summary>
    /// The handle comes back as an int, and DelayOpen treats any positive value as the window being
    /// present.
    /// </summary>
    [DllImport("user32", EntryPoint = "FindWindow")]
    static internal extern int FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll", SetLastError = false)]
    private static extern IntPtr GetDesktopWindow();

    [ComImport, Guid("4ce576fa-83dc-4F88-951c-9d0782b4e376")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    class UIHostNoLaunch
    {
    }


    [ComImport]
    [Guid("5752238B-24F0-495A-82F1-2FD593056796")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressUnmanagedCodeSecurity]
    public interface IFrameworkInputPane
    {
        [PreserveSig]
        int Advise(
            [MarshalAs(UnmanagedType.IUnknown)] object pWindow,
            [MarshalAs(UnmanagedType.IUnknown)] object pHandler,
            out int pdwCookie);

        [PreserveSig]
        int AdviseWithHWND(
            IntPtr hwnd,
            [MarshalAs(UnmanagedType.IUnknown)] object pHandler,
            out int pdwCookie);

        [PreserveSig]
        int Unadvise(
            int pdwCookie);

        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing. isNotVisible ignores it and reads
        /// only the rectangle.
        /// </summary>
        [PreserveSig]
        int Location(
            out Rectangle prcInputPaneScreenLocation);
    }

    #endregion

    private Thread openThread;
    /// <summary>
    /// Launched at most once per DelayOpen run, and only while the keyboard window is not yet
    /// found.
    /// </summary>
    private string exePath = @"C:\Program Files\Common Files\Microsoft Shared\Ink\TabTip.exe";

    public void OnPointerClick(PointerEventData eventData)
    {
        // Aborting the previous thread keeps rapid clicks from leaving several polling loops
        // running at once.
        if (openThread != null)
        {
            openThread.Abort();
        }
        openThread = new Thread(DelayOpen);
        openThread.Start();
    }

    private void DelayOpen()
    {
        // Polls every 100 ms until its window exists, launching TabTip.exe on the first pass. Once
        // the window is found, the keyboard is toggled only if its pane currently has zero size,
        // so a keyboard that is already visible is not closed again.
        bool launched = false;
        while (openThread != null && openThread.ThreadState != System.Threading.ThreadState.Aborted)
        {
            int key = FindWindow("IPTIP_Main_Window", String.Empty);
            if (key > 0)
            {
                if (isNotVisible())
                {
                    Show();
                }
                break;
            }

            if (!launched)
            {
                // Process.Start can return null, which the ?. skips. Dispose releases the Process
                // handle only; the started keyboard keeps running.
                Process.Start(exePath)?.Dispose();
                launched = true;
            }
            System.Threading.Thread.Sleep(100);
        }
    }

    private void OnDestroy()
    {
        if (openThread != null)
        {
            openThread.Abort();
        }
        openThread = null;

    }

    private void Show()
    {
        try
        {
            ITipInvocation objTipInvo = (ITipInvocation)new UIHostNoLaunch();
            objTipInvo.Toggle(GetDesktopWindow());
            // The COM object is released straight after the call instead of waiting for
            // finalization.
            Marshal.ReleaseComObject(objTipInvo);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("exception : " + e.Message );
        }
    }
    //用这个判断更好一些
    private bool isNotVisible()
    {
        var pane = (IFrameworkInputPane)new FrameworkInputPane();
        Rectangle rect;
        pane.Location(out rect);
        // The rectangle is a value copied out before release, so it stays valid afterwards.
        Marshal.ReleaseComObject(pane);
        return rect.Width == 0 && rect.Height == 0;
    }
}
