/*
 * Names six operating system platforms; Windows, being zero, is the default value.
 */
namespace ObvaVex.Components.Services
{
    public enum PlatformOS
    {
        Windows,
        Linux,
        MacOS,
        Android,
        iOS,
        WinPhone
    }
}
