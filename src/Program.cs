namespace WiFiEnhancer
{
	using System;
	using System.Windows.Forms;

	static class Program
	{
		/// <summary>
		/// Form1 shows or hides itself by its saved settings, so the loop is run without it and
		/// ends when the form is disposed.
		/// </summary>
		[STAThread]
		static void Main()
		{
			new Form1().Disposed += delegate { Application.ExitThread(); };
			Application.Run();
		}
	}
}
