namespace SerialImageDisplay
{
	public class App : System.Windows.Application
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public App()
		{
		}
	}
}
