/*
 * Runs the screenshot program's forms in-process under xUnit and drives them through their
 * controls and their protected event methods, which are raised by reflection. Each test gets a new
 * main window from the constructor, after the per-user settings folder is wiped and reloaded and
 * with shutter sounds off. Dispose deletes the captures written since the test began, wipes the
 * settings again and stops any upload server the test started. Capture helpers drag a rectangle on
 * the overlay and read back the newest file in the Selected Area folder. The upload tests start
 * UploadServer.exe under mono on a free port and point uploadurl at it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EasyScreenshot_2._3;
using EasyScreenshot_2._3.Properties;
using Xunit;

// The forms share the clipboard, the settings and the capture folders.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScreenshotTool.Tests
{
    /// <summary>
    /// Drives the program as it joins its forms: a real main window, its button, and the overlay's
    /// mouse and key events.
    /// </summary>
    public class ScreenshotToolTests : IDisposable
    {
        /// <summary>
        /// The tests read captures from Pictures/EasyScreenshot/Selected Area; NewCaptures treats a
        /// missing folder as no captures.
        /// </summary>
        static readonly string SelectedArea = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "EasyScreenshot", "Selected Area");
        readonly main mainForm;
        /// <summary>
        /// Set one second early so that a capture written in the test's first second still passes
        /// the &gt;= filter even where file times are coarser than DateTime.Now.
        /// </summary>
        readonly DateTime started = DateTime.Now.AddSeconds(-1);
        /// <summary>
        /// The UploadServer process started by StartServer, or null; Dispose kills it only when it
        /// is not null.
        /// </summary>
        Process server;

        public ScreenshotToolTests()
        {
            // FirstStart reloads the settings, so the sound setting has to change after it, or the
            // reload would bring back its default of True.
            FirstStart();
            Settings.Default.enableshuttersounds = false;
            mainForm = new main();
            mainForm.Show();
        }

        public void Dispose()
        {
            // Cleanup runs in this order: the capture files, then the window, then the saved and
            // in-memory settings, then the server.
            foreach (string file in NewCaptures())
            {
                File.Delete(file);
            }
            mainForm.Dispose();
            FirstStart();
            if (server != null)
            {
                server.Kill();
            }
        }

        /// <summary>
        /// Mono keeps the user's settings in (local data)/(company)/(assembly)_(evidence)/user.config.
        /// </summary>
        static void FirstStart()
        {
            // Deletes every folder matching ScreenshotTool.Tests_* one level under each company
            // folder, with all its contents; Reload then drops the in-memory values, so every
            // setting reads its default again.
            foreach (string company in Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)))
                foreach (string folder in Directory.GetDirectories(company, "ScreenshotTool.Tests_*"))
                    Directory.Delete(folder, true);
            Settings.Default.Reload();
        }

        static void Raise(object target, Type type, string method, EventArgs e)
        {
            // GetMethod gives null if the type has no such method, and Invoke on it then throws;
            // an exception thrown by the handler comes back wrapped in a
            // TargetInvocationException.
            type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
        }

        SelectArea OpenOverlay()
        {
            ((Button)mainForm.Controls["SelectAreaButton"]).PerformClick();
            // The click hides main and opens the overlay, which is looked up by the form name
            // SelectArea; the result is null if no such form is open.
            return (SelectArea)Application.OpenForms["SelectArea"];
        }

        void Drag(Rectangle r)
        {
            SelectArea area = OpenOverlay();
            // Presses at the rectangle's top-left corner and releases at Right and Bottom, which
            // are X + Width and Y + Height; so (620, 480, -120, -80) presses at 620,480 and
            // releases at 500,400, a drag up and to the left.
            Raise(area, typeof(Control), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, r.X, r.Y, 0));
            Raise(area, typeof(Control), "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, r.Right, r.Bottom, 0));
            Raise(area, typeof(Control), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, r.Right, r.Bottom, 0));
        }

        string[] NewCaptures()
        {
            // Keeps only the files whose last write time is at or after started, so files left
            // from earlier runs are ignored.
            return Directory.Exists(SelectedArea) ? Directory.GetFiles(SelectedArea).Where(f => File.GetLastWriteTime(f) >= started).ToArray() : new string[0];
        }

        Bitmap Capture(Rectangle r)
        {
            // Captures are named by the second, so each one waits for a new second.
            Thread.Sleep(1000);
            Drag(r);
            // Takes the newest of the new captures, so the drag must have written its file before
            // Drag returns.
            string file = NewCaptures().OrderBy(File.GetLastWriteTime).Last();
            // The bytes are copied into memory so that the Bitmap does not hold the file open and
            // Dispose can still delete it.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(file)));
        }

        [Fact]
        public void StartOpensMainAndItsButtonOpensTheOverlay()
        {
            Assert.Same(mainForm, Application.OpenForms["main"]);
            // main is found under the name its InitializeComponent gives it, and its tray icon is
            // visible from the start.
            Assert.True(mainForm.Notifications.Visible);
            SelectArea area = OpenOverlay();
            Assert.True(area.Visible);
            Assert.False(mainForm.Visible);
            // With neither outline colour on, the overlay paints without an outline.
            Settings.Default.redline = false;
            using (Bitmap canvas = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(canvas))
            {
                // The paint goes into an off-screen 100 by 100 bitmap; the test passes as long as
                // OnPaint returns without throwing.
                Raise(area, typeof(Control), "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 100, 100)));
            }
            area.Close();
        }

        [Fact]
        public void DragSavesAndCopiesTheRectangleAndShowsMain()
        {
            // Text goes on the clipboard first, so the later image check shows that the drag
            // replaced it.
            Clipboard.SetText("before");
            using (Bitmap saved = Capture(new Rectangle(500, 400, 120, 80)))
            {
                // A 120 by 80 drag gives a file of exactly that size, saved as JPEG.
                Assert.Equal(new Size(120, 80), saved.Size);
                Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
            }
            // A drag up and to the left captures the same area.
            using (Bitmap saved = Capture(new Rectangle(620, 480, -120, -80)))
            {
                Assert.Equal(new Size(120, 80), saved.Size);
            }
            Assert.True(Clipboard.ContainsImage());
            // Mono reads back no image, but asking for one reads the bitmap the clipboard keeps.
            Clipboard.GetImage();
            // After the drags, main is shown again and no overlay is left open.
            Assert.True(mainForm.Visible);
            Assert.Null(Application.OpenForms["SelectArea"]);
        }

        [Fact]
        public void CtrlCClosesTheOverlayWithoutACapture()
        {
            SelectArea area = OpenOverlay();
            Raise(area, typeof(Control), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            // A click without a drag leaves the overlay open.
            Raise(area, typeof(Control), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            Assert.Same(area, Application.OpenForms["SelectArea"]);
            // Ctrl+C is passed as one key value: the C key combined with the Control modifier.
            Raise(area, typeof(Control), "OnKeyDown", new KeyEventArgs(Keys.C | Keys.Control));
            Assert.Null(Application.OpenForms["SelectArea"]);
            Assert.True(mainForm.Visible);
            // No file has been written to Selected Area since the test began.
            Assert.Empty(NewCaptures());
        }

        static int LimePixels(Bitmap image)
        {
            // Counts strongly green pixels in the top-left 60 by 30 area: green has to exceed both
            // red and blue by more than 100. Lime (0,255,0) counts and mid grey (128,128,128) does
            // not, which leaves room for JPEG shifting the colours.
            int count = 0;
            for (int x = 0; x < 60; x++)
                for (int y = 0; y < 30; y++)
                {
                    Color c = image.GetPixel(x, y);
                    if (c.G > c.R + 100 && c.G > c.B + 100) count++;
                }
            return count;
        }

        [Fact]
        public void WatermarkDrawsItsTextAtTheTopLeft()
        {
            Settings.Default.watertext = "WWW";
            Settings.Default.watercolor = Color.Lime;
            Settings.Default.waterfont = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold);
            Rectangle r = new Rectangle(500, 400, 200, 100);
            // Text, colour and font are set while watermark is still off, so this first capture
            // checks that the screen itself has no lime in that corner.
            using (Bitmap plain = Capture(r))
            {
                Assert.Equal(0, LimePixels(plain));
            }
            Settings.Default.watermark = true;
            using (Bitmap marked = Capture(r))
            {
                // More than 50 of the 1800 pixels checked have to be lime once watermark is on.
                Assert.True(LimePixels(marked) > 50);
            }
        }

        [Fact]
        public void SettingsPageSavesAChange()
        {
            PropertyGrid grid = (PropertyGrid)mainForm.Controls["SettingsGrid"];
            Assert.Same(Settings.Default, grid.SelectedObject);
            // The value is set through the property descriptor as the grid would set it, and then
            // OnPropertyValueChanged runs main's handler, which saves.
            PropertyDescriptor savetoES = TypeDescriptor.GetProperties(grid.SelectedObject)["SavetoES"];
            savetoES.SetValue(grid.SelectedObject, false);
            Raise(grid, typeof(PropertyGrid), "OnPropertyValueChanged", new PropertyValueChangedEventArgs(grid.SelectedGridItem, true));
            // Reload reads back what was saved, so the asserts check the file: the changed flag,
            // and a text and a colour that were never touched and still read their defaults.
            Settings.Default.Reload();
            Assert.False(Settings.Default.SavetoES);
            Assert.Equal("Screenshot", Settings.Default.watertext);
            Assert.Equal(Color.Red, Settings.Default.watercolor);
        }

        [Fact]
        public void ClickOnTheSuccessBalloonCopiesItsUrl()
        {
            Clipboard.SetText("before");
            // An error balloon leaves the clipboard as it was, while an Info balloon copies its
            // title.
            mainForm.Notifications.BalloonTipTitle = "Image failed to upload";
            mainForm.Notifications.BalloonTipIcon = ToolTipIcon.Error;
            Raise(mainForm.Notifications, typeof(NotifyIcon), "OnBalloonTipClicked", EventArgs.Empty);
            Assert.Equal("before", Clipboard.GetText());
            mainForm.Notifications.BalloonTipTitle = "http://127.0.0.1/abc";
            mainForm.Notifications.BalloonTipIcon = ToolTipIcon.Info;
            Raise(mainForm.Notifications, typeof(NotifyIcon), "OnBalloonTipClicked", EventArgs.Empty);
            Assert.Equal("http://127.0.0.1/abc", Clipboard.GetText());
        }

        /// <summary>
        /// Starts the stand-in upload server on a free loopback port and points the uploads at it.
        /// </summary>
        void StartServer(string account)
        {
            // Port 0 makes the system pick a free loopback port, and the listener is stopped at
            // once so that the server can bind to that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // mono runs UploadServer.exe from the test output folder with the port and one
            // user:password account; standard output is redirected so the test can read the
            // server's lines.
            server = Process.Start(new ProcessStartInfo("mono", "UploadServer.exe " + port + " " + account) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            // Blocks until the server's first line, so no upload is sent before it is listening.
            Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
            // The server answers api/upload and api/uploadAndPost under this address.
            Settings.Default.uploadurl = "http://127.0.0.1:" + port + "/api/";
        }

        void OwnAccount(string password)
        {
            // The server accepts only alice with secret, so any other password fails the login.
            StartServer("alice:secret");
            Settings.Default.yourtwitter = true;
            Settings.Default.user = "alice";
            Settings.Default.pass = password;
        }

        [Fact]
        public void OwnAccountUploadShowsTheUrlThatServesTheCapture()
        {
            OwnAccount("secret");
            Drag(new Rectangle(500, 400, 120, 80));
            Assert.Equal(ToolTipIcon.Info, mainForm.Notifications.BalloonTipIcon);
            string url = mainForm.Notifications.BalloonTipTitle;
            Assert.StartsWith(Settings.Default.uploadurl.Replace("api/", ""), url);
            // The URL serves the uploaded bytes, which decode to the 120 by 80 capture.
            using (Bitmap served = new Bitmap(new MemoryStream(new WebClient().DownloadData(url))))
            {
                Assert.Equal(new Size(120, 80), served.Size);
            }
        }

        [Fact]
        public void UploadAndPostCarriesTheMessage()
        {
            OwnAccount("secret");
            Settings.Default.yourtweet = true;
            Drag(new Rectangle(500, 400, 120, 80));
            // With yourtweet on, the server prints the message followed by the URL; ReadLine
            // blocks until that line is written.
            string posted = server.StandardOutput.ReadLine();
            Assert.StartsWith("Uploaded by ", posted);
            Assert.EndsWith(" " + mainForm.Notifications.BalloonTipTitle, posted);
        }

        [Fact]
        public void SharedAccountUploads()
        {
            // The shared account comes from the program's .config file.
            StartServer("team:teampass");
            // esuser and espass have no setters, so the test writes them through the indexer, in
            // memory only; the Reload in Dispose restores them.
            Settings.Default["esuser"] = "team";
            Settings.Default["espass"] = "teampass";
            Settings.Default.estwitter = true;
            Drag(new Rectangle(500, 400, 120, 80));
            Assert.Equal(ToolTipIcon.Info, mainForm.Notifications.BalloonTipIcon);
            Assert.EndsWith(" " + mainForm.Notifications.BalloonTipTitle, server.StandardOutput.ReadLine());
        }

        [Fact]
        public void WrongPasswordReportsTheFailure()
        {
            OwnAccount("wrong");
            Drag(new Rectangle(500, 400, 120, 80));
            Assert.Equal(ToolTipIcon.Error, mainForm.Notifications.BalloonTipIcon);
            // The server's fail response for the wrong password ends in an error balloon with this
            // text.
            Assert.Equal("Invalid Twitter username or password", mainForm.Notifications.BalloonTipText);
            // With the server gone, the capture ends as usual and leaves no temporary file.
            server.Kill();
            // WaitForExit makes sure the server is gone before the next drag, and clearing the
            // field keeps Dispose from killing it a second time.
            server.WaitForExit();
            server = null;
            Drag(new Rectangle(500, 400, 120, 80));
            Assert.True(mainForm.Visible);
            Assert.Null(Application.OpenForms["SelectArea"]);
            // Temporary sits beside Selected Area, and no file in it may have been written since
            // the test began.
            Assert.Empty(Directory.GetFiles(Path.Combine(SelectedArea, "..", "Temporary")).Where(f => File.GetLastWriteTime(f) >= started));
        }
    }
}
