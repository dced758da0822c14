// Stand-in for the program's hidden string table, whose strings are not part of this source.
// It decodes nothing: every index gives an empty string, so the About window's Update link
// fails into its own error box instead of crashing the window.
namespace StringResources
{
	internal static class StringTable
	{
		internal static string exjqIwm297(int index)
		{
			return string.Empty;
		}
	}
}
