/*
 * Imports the user32 GetWindow call and adds an overload that asks for a window's relatives under
 * each command, showing a message box for each non-zero handle, then walks up the owner chain.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DicomViewer
{
    public static class win32
    {
        /// <summary>
        /// GetWindow returns IntPtr.Zero when no such window exists; SetLastError lets
        /// Marshal.GetLastWin32Error report the cause.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, GetWindowCmd uCmd);


        public static void GetWindow(IntPtr hWnd)
        {
            var i = GetWindow(hWnd, GetWindowCmd.GW_CHILD);
            if (i != IntPtr.Zero)
            {
                MessageBox.Show("找到了0" + i.ToString());
            }
            i = GetWindow(hWnd, GetWindowCmd.GW_ENABLEDPOPUP);
            if (i != IntPtr.Zero)
            {
                MessageBox.Show("找到了1" + i.ToString());
            }
            i = GetWindow(hWnd, GetWindowCmd.GW_HWNDFIRST);
            if (i != IntPtr.Zero)
            {
                MessageBox.Show("找到了2" + i.ToString());
            }
            i = GetWindow(hWnd, GetWindowCmd.GW_HWNDLAST);
            if (i != IntPtr.Zero)
            {
                MessageBox.Show("找到了3" + i.ToString());
            }
            i = GetWindow(hWnd, GetWindowCmd.GW_HWNDNEXT);
            if (i != IntPtr.Zero)
            {
                MessageBox.Show("找到了4" + i.ToString());
            }
            i = GetWindow(hWnd, GetWindowCmd.GW_HWNDPREV);
            if (i != IntPtr.Zero)
            {
                MessageBox.Show("找到了5" + i.ToString());
            }
            i = GetWindow(hWnd, GetWindowCmd.GW_OWNER);
            if (i != IntPtr.Zero)
            {
                MessageBox.Show("找到了6" + i.ToString());
            }
            // The loop starts from the owner handle found above, so that owner is shown again,
            // then each further owner follows until a window has none.
            while (i != IntPtr.Zero)
            {
                MessageBox.Show("找到了111" + i.ToString());
                i = GetWindow(i, GetWindowCmd.GW_OWNER);
            }
        }
    }


}
