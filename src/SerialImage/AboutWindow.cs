/*
 * Code-behind for the about window; its hyperlink click starts a process from a string-table
 * entry.
 */
using System;
using System.Windows;

namespace SerialImage
{
	/// <summary>
	/// AboutWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class AboutWindow
	{
		public AboutWindow()
		{
			InitializeComponent();
		}

		// ハイパーリンク[Click]処理
		private void UpdateHlk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(StringResources.StringTable.exjqIwm297(0));
			}
			catch (Exception ex)
			{
				// A failed launch is shown in an error box, not rethrown, so the window stays
				// open.
				MessageBox.Show(ex.Message, StringResources.StringTable.exjqIwm297(92), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}
	}
}
