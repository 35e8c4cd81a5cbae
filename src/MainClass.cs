/*
 * Initializes AppKit, then starts the application run loop with the process arguments.
 */
using AppKit;

namespace VectorEditor.Mac
{
	static class MainClass
	{
		static void Main(string[] args)
		{
			NSApplication.Init();
			NSApplication.Main(args);
		}
	}
}
