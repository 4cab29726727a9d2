/*
 * Names the Win32 GetWindow command codes as unsigned values.
 */
namespace DicomViewer
{
    public enum GetWindowCmd : uint
    {
        GW_HWNDFIRST = 0U,
        GW_HWNDLAST = 1U,
        GW_HWNDNEXT = 2U,
        GW_HWNDPREV = 3U,
        GW_OWNER = 4U,
        GW_CHILD = 5U,
        GW_ENABLEDPOPUP = 6U
    }
}
