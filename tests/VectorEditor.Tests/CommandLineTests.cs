/*
 * Runs the app's real entry point with command-line arguments and checks what it writes. One test
 * checks the PNG exported from a drawing file, and the other checks the help text written to
 * standard error for an unknown argument. RunApp is the shared path for both: it resets process
 * state, captures standard error, runs the entry point and waits for it to return.
 */
using System;
using System.IO;
using System.Threading;
using SkiaSharp;
using VectorEditor.Mac;

namespace VectorEditor.Tests
{
    /// <summary>The app run from a terminal: it does what the arguments say, then quits.</summary>
    public class CommandLineTests
    {
        private static string RunApp(params string[] args)
        {
            AppHost.ResetProcessState();
            var errors = new StringWriter();
            var previous = Console.Error;
            Console.SetError(errors);
            Exception failure = null;
            try
            {
                // The entry point runs on its own thread so that a run that never quits fails the
                // 30-second Join assert instead of hanging the test run. An exception thrown there
                // is kept in failure and reported by Assert.Null, because it would not reach this
                // thread.
                var thread = new Thread(() =>
                {
                    try
                    {
                        typeof(AppDelegate).Assembly.EntryPoint.Invoke(null, new object[] { args });
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                });
                thread.Start();
                Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
                Assert.Null(failure);
            }
            finally
            {
                // Standard error is restored even when an assert fails, so later tests write to
                // the real stream.
                Console.SetError(previous);
            }
            return errors.ToString();
        }

        [Fact]
        public void ExportWritesAPngOfTheDrawing()
        {
            var dir = DocumentTests.TempDir();
            var png = Path.Combine(dir, "out.png");
            // An empty error stream is the success condition for a run that should print nothing.
            Assert.Equal("", RunApp(DocumentTests.MakeDrawingFile(dir), "--export", png));
            using (var image = SKBitmap.Decode(png))
            {
                // The drawing's area with a 10-point margin: the rectangle fills (10, 10)–(50, 40).
                Assert.Equal(60, image.Width);
                Assert.Equal(50, image.Height);
                // (30, 25) is the centre of the rectangle's (10, 10)–(50, 40) area, and (5, 5)
                // lies in the margin.
                Assert.Equal(SKColors.Red, image.GetPixel(30, 25));
                Assert.Equal(SKColors.White, image.GetPixel(5, 5));
            }
        }

        [Fact]
        public void UnknownArgumentsGiveTheHelpMessage()
        {
            var errors = RunApp("--frobnicate");
            Assert.Contains("Unknown arguments: --frobnicate", errors);
            Assert.Contains("--export", errors);
        }
    }
}
