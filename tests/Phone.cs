/*
 * Gives each test its own sandbox phone: a temporary root whose store and media subfolders are
 * published in environment variables, a runner that starts PhoneHost with scripted input and
 * splits what it prints into screens, and helpers that make four-colour PNGs, save them into
 * albums through GlobalFunctions and read back album files and image sizes. Environment variables
 * and App.userMode are process-wide, which is why the assembly attribute turns off parallel tests
 * so one Phone cannot overwrite another's settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using PhotoSafe;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The app on the stand-in phone with a store and media library of its own; each Run starts it
    // anew through the host and types the lines given, and returns the screens it printed.
    public sealed class Phone : IDisposable
    {
        /// <summary>
        /// A new temporary directory for every Phone, so files never carry over between tests;
        /// Dispose deletes it with everything beneath it.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("phone").FullName;
        /// <summary>
        /// Raw text of the most recent run, kept after RunWith returns so a test can check more
        /// than the split screens.
        /// </summary>
        public string Output = "";

        public Phone()
        {
            // The started host inherits these variables, so it works on the same store and media
            // folders as the in-process calls.
            Environment.SetEnvironmentVariable("PHONE_STORE", Store);
            Environment.SetEnvironmentVariable("PHONE_MEDIA", Media);
            App.userMode = App.UserMode.Secure;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        public string Store => Path.Combine(Root, "store");
        public string Media => Path.Combine(Root, "media");

        public string[] Run(params string[] lines)
        {
            return RunWith(null, lines);
        }

        public string[] RunWith(string token, params string[] lines)
        {
            // UTF8Encoding(false) writes no byte-order mark, so the first scripted line reaches
            // the host without a stray prefix.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = Encoding.UTF8 };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll"));
            if (token != null)
            {
                start.ArgumentList.Add("--token");
                start.ArgumentList.Add(token);
            }
            using (Process host = Process.Start(start))
            {
                // A final quit is always appended, and closing the input then marks its end for
                // the host.
                host.StandardInput.Write(string.Join("\n", lines) + "\nquit\n");
                host.StandardInput.Close();
                // Reading to the end before waiting keeps the host from blocking on a full output
                // pipe.
                Output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
            }
            // Fails the run if the host printed either of these texts anywhere in its output.
            Assert.DoesNotContain("unhandled", Output);
            Assert.DoesNotContain("no element", Output);
            // Splits at each prompt, so "A\n> B\n> " gives "A", "B" and an empty last screen.
            return Output.Split("\n> ");
        }

        // A PNG of that size, one colour a quarter: red, green / blue, yellow.
        public string Picture(int width, int height, string folder = null)
        {
            // A GUID name keeps repeated calls in one folder from colliding.
            string path = Path.Combine(folder ?? Root, Guid.NewGuid() + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Quarters(width, height).ToArray());
            return path;
        }

        public static MemoryStream Quarters(int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            {
                // The background stays visible only in the bottom-right quarter, which makes it
                // the yellow one.
                canvas.Clear(SKColors.Yellow);
                canvas.DrawRect(0, 0, width / 2, height / 2, new SKPaint { Color = SKColors.Red });
                canvas.DrawRect(width / 2, 0, width, height / 2, new SKPaint { Color = SKColors.Lime });
                canvas.DrawRect(0, height / 2, width / 2, height, new SKPaint { Color = SKColors.Blue });
                // A MemoryStream built over the bytes starts at position 0, so callers can decode
                // it straight away.
                return new MemoryStream(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
        }

        public void AddPhotos(string album, params int[] widths)
        {
            foreach (int width in widths)
            {
                // Every added photo is 30 pixels high; only the width varies.
                using (FileStream photo = File.OpenRead(Picture(width, 30)))
                {
                    GlobalFunctions.IsoStorage_SavePhoto(photo, @"Pictures\" + album);
                }
            }
        }

        // The album's full photos as the app lists them, by file name.
        public string[] Photos(string album)
        {
            string folder = Path.Combine(Store, "Pictures", album);
            // Names starting with TN_ are left out, the order is ordinal so indexes are stable,
            // and an absent album gives an empty array.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).Where(n => !n.StartsWith("TN_")).OrderBy(n => n, StringComparer.Ordinal).ToArray() : new string[0];
        }

        public string Size(string album, string file)
        {
            using (SKCodec codec = SKCodec.Create(Path.Combine(Store, "Pictures", album, file)))
            {
                // Reads only the image header, giving for example "400x30".
                return codec.Info.Width + "x" + codec.Info.Height;
            }
        }
    }
}
