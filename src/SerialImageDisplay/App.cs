/*
 * Starts the WPF application on an STA thread, which WPF requires, with the main window shown.
 */
namespace SerialImageDisplay
{
	public class App : System.Windows.Application
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public App()
		{
		}

		[System.STAThread]
		public static void Main()
		{
			new App().Run(new SerialImage.MainWindow());
		}
	}
}
