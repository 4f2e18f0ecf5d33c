/*
 * Stand-in for the host program's WPF library (see UploadSettingsVm.cs): its strings.
 */
namespace TechSmith.WPF.Properties
{
    public static class Resources
    {
        public static string DefaultEmptyFileName => "Untitled";
    }
}
