/*
 * A borderless, transparent WPF overlay that shows large green text, such as a channel number or
 * volume, and hides itself after a delay. One lazily created instance is shared; the text block is
 * built in code and added to the InkCanvas from the XAML. Each setText call replaces the previous
 * hide timer.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace TVController
{
	/// <summary>
	/// ShowInput.xaml 的互動邏輯
	/// </summary>
	public partial class ShowInput : System.Windows.Window
	{
		private static readonly Lazy<ShowInput> LazyInstance	= new Lazy<ShowInput>(() => new ShowInput());
		public static ShowInput Instance {
			get { return LazyInstance.Value; }
		}

		System.Windows.Controls.TextBlock	textBlock;

		System.Threading.Timer timer					= null;

		private ShowInput() {
			this.InitializeComponent ();

			textBlock		= new System.Windows.Controls.TextBlock();
			textBlock.Width	= this.Width;
			textBlock.Height	= this.Height;
			textBlock.Text	= "";
			textBlock.TextAlignment	= System.Windows.TextAlignment.Center;
			textBlock.FontSize	= 80;
			textBlock.Foreground	= new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LimeGreen);
			textBlock.TextWrapping	= System.Windows.TextWrapping.NoWrap;

			inkCanvas.Children.Add (textBlock);
			inkCanvas.IsEnabled	=	false;

			// Defaults to the right edge of the primary screen; setLocation can move it.
			Left	=	Screen.PrimaryScreen.Bounds.Width-Width;

			Console.WriteLine(Width+","+Height);
		}

		/// <summary>
		/// Both strings must parse to non-negative integers; otherwise the position stays as it
		/// was, so "-5" or "abc" is ignored.
		/// </summary>
		public void setLocation(string left, string top) {
			if (top == null || top.Length == 0 || left == null || left.Length == 0)
				return;

			int topInt	= -1;
			int leftInt	= -1;
			try {
				topInt		=	int.Parse(top);
				leftInt		=	int.Parse(left);
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
			}
			if (topInt < 0 || leftInt < 0)
				return;

			Top			=	topInt;
			Left		=	leftInt;
		}

		public void setText (string text, int displayingTime = 3000) {
			textBlock.Text	=	text;

			try {
				// Dispose stops and releases the earlier timer so an old hide cannot cut the new
				// text short; the new timer fires once after displayingTime milliseconds on a pool
				// thread.
				if (timer != null)
					timer.Dispose ();
				timer	= new System.Threading.Timer (obj => {
					Instance.hideForm ();
				}, null, displayingTime, -1);
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
			}
		}

		public void hideForm() {
			// The timer calls this from a pool thread, so the text is cleared and the window
			// hidden through its dispatcher.
			this.Dispatcher.BeginInvoke (
				new Action(() => {
					textBlock.Text		= "";
					Hide();
				})
			,null);
		}
	}
}
