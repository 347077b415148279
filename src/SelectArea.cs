/*
 * Shows a borderless, translucent window over the primary screen where the user drags a rectangle.
 * It then captures that part of the screen and sends the picture to whichever outputs the settings
 * enable: the clipboard, a save dialog, a timestamped file under the Pictures folder, and uploads
 * to one or two accounts. Mouse down fixes the anchor, mouse move grows the rectangle from it, and
 * paint draws the outline. Mouse up does all the work, then shows the form registered as "main"
 * and closes. Two near-identical helpers upload a hand-built multipart body and return the
 * server's XML answer, which mouse up reads to report success or failure. Ctrl+C leaves without
 * capturing, and when the watermark setting is on every output uses a copy with text drawn at its
 * top-left corner.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Imaging;
using EasyScreenshot_2._3.Properties;
using System.Media;
using System.Threading;
using System.Net;
using System.IO;
using System.Xml;

namespace EasyScreenshot_2._3
{
    /// <summary>
    /// Full-screen selection overlay; one instance handles one capture and closes itself
    /// afterwards.
    /// </summary>
    public class SelectArea : Form
    {

        /// <summary>
        /// Capture bitmap held at class level; MouseUp creates a new one for each selection and
        /// disposes it before closing, and the watermark branch copies from it.
        /// </summary>
        static Bitmap BMP;
        /// <summary>
        /// Drawing surface over BMP, used only for the screen copy and disposed together with it.
        /// </summary>
        static Graphics GFXSS;

        /// <summary>
        /// InitializeComponent never assigns this, so Dispose finds it null and goes straight to
        /// the base class.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Both paths end with the directory separator so a file name can be appended directly.
        /// </summary>
        private string SelectiveAreaString = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "EasyScreenshot", "Selected Area") + Path.DirectorySeparatorChar;
        /// <summary>
        /// Temporary copies exist here only for one upload; each is deleted right after its upload
        /// call returns.
        /// </summary>
        private string TemporaryImage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "EasyScreenshot", "Temporary") + Path.DirectorySeparatorChar;


        /// <summary>
        /// Copies of the selection's left, top, width and height, taken at mouse up and used for
        /// the bitmap size and the screen copy origin.
        /// </summary>
        int x = 0;
        int y = 0;
        int width = 0;
        int height = 0;
        /// <summary>
        /// Current selection in client coordinates. Its width and height are never negative because
        /// MouseMove builds it from min and max corners; it is zero-sized right after a press.
        /// </summary>
        private Rectangle rect;
        /// <summary>
        /// Point where the button went down; it stays fixed for the whole drag while the opposite
        /// corner follows the cursor.
        /// </summary>
        private Point anchor;
        /// <summary>
        /// Rebuilt on every paint from the line settings, so a settings change shows on the next
        /// repaint.
        /// </summary>
        Pen pen = null;


        /// <summary>
        /// Releases designer components, if any, before the form's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the load, paint, key and mouse handlers; the 284 by 262 client size is replaced in
        /// SelectArea_Load by the primary screen size.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectArea));
            this.SuspendLayout();
            // 
            // SelectArea
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SelectArea";
            this.Text = "SelectArea";
            this.Load += new System.EventHandler(this.SelectArea_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SelectArea_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectArea_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SelectArea_KeyPress);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SelectArea_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SelectArea_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SelectArea_MouseUp);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The cross cursor marks the exact pixel under the pointer. Double buffering stops the
        /// outline flickering, since every mouse move calls Invalidate and repaints the form.
        /// </summary>
        public SelectArea()
        {
            InitializeComponent();
            Cursor = Cursors.Cross;
            DoubleBuffered = true;
        }

        /// <summary>
        /// Posts the file and credentials as one multipart form and returns the raw response body,
        /// or a fail answer when the server answers with an error status or cannot be reached.
        /// </summary>
        private string UploadPicture(string path, string username, string password, string message)
        {
            // Stays empty only if the response body is empty; a caught WebException replaces it
            // with a fail answer.
            string results = String.Empty;

            // The whole file is read before the try, so a missing or locked file throws to the
            // caller instead of becoming a fail answer.
            byte[] image = File.ReadAllBytes(path);
            // Latin-1 maps each byte 0 to 255 to one char with the same code and back, so the
            // binary image survives the trip through the StringBuilder. A byte 0xFF becomes U+00FF
            // and is written back as 0xFF at the GetBytes call below.
            string imageText = Encoding.GetEncoding("iso-8859-1").GetString(image);
            // A GUID string is 36 characters, so each part marker is "--" plus those 36 and the
            // closing marker adds two more dashes; the random value keeps the marker from
            // appearing inside the image bytes by chance.
            string boundary = Guid.NewGuid().ToString();
            string start = "--" + boundary;
            string end = "--" + boundary + "--";

            // The endpoint is the plain concatenation of the uploadurl setting and "upload", so
            // the setting must already end with a slash for this to form a path below it.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Settings.Default.uploadurl + "upload");
            req.PreAuthenticate = true;
            // Lets the request buffer the written body, which goes with the fixed ContentLength
            // set below.
            req.AllowWriteStreamBuffering = true;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            req.Method = "POST";

            StringBuilder data = new StringBuilder();

            data.AppendLine(start);
            // The filename field carries the full local path as passed in, not only the file name.
            data.AppendLine("Content-Disposition: file; name=\"media\"; filename=\"" + path + "\"");
            // Derives the type from the extension: "shot.JPG" gives ".JPG", lowered to ".jpg", and
            // Substring(1, 3) yields "jpg", so the header reads "image/jpg". A path with no
            // extension gives an empty string, and Substring(1, -1) then throws.
            data.AppendLine("Content-Type: image/" + Path.GetExtension(path).ToLower().Substring(1, Path.GetExtension(path).Length - 1));
            data.AppendLine();
            // AppendLine adds a line break after the image text, which separates the part body
            // from the next marker.
            data.AppendLine(imageText);

            data.AppendLine(start);
            data.AppendLine("Content-Disposition: form-data; name=\"username\";");
            data.AppendLine();
            data.AppendLine(username);

            data.AppendLine(start);
            data.AppendLine("Content-Disposition: form-data; name=\"password\";");
            data.AppendLine();
            data.AppendLine(password);

            // This marker opens a part that has no headers, as the closing marker follows it
            // directly.
            data.AppendLine(start);

            data.AppendLine(end);

            // Encodes back with the same Latin-1 encoding so the image bytes come out exactly as
            // read.
            byte[] fixData = Encoding.GetEncoding("iso-8859-1").GetBytes(data.ToString());

            // The declared length must equal the bytes written below, or the request fails when
            // the stream is closed.
            req.ContentLength = fixData.Length;

            try
            {
                // Opening the request stream is inside the try, so a connection that cannot be
                // made also lands in the catch.
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(fixData, 0, fixData.Length);
                    stream.Flush();
                    stream.Close();

                    // The response is requested only after the whole body has been written and the
                    // stream closed.
                    using (WebResponse response = req.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        results = reader.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                // An error status or an unreachable server fails the upload. The answer then takes
                // the server's own fail form, so the caller goes on and deletes the file.
                results = "<rsp stat=\"fail\"><err code=\"" + ex.Status + "\" /></rsp>";
            }
            // Returns either the server body or the fail form built in the catch; callers pass the
            // result straight to an XML parser.
            return results;
        }

        /// <summary>
        /// Same request as UploadPicture, but sent to the "uploadAndPost" endpoint with a message
        /// part added when the message has text other than whitespace.
        /// </summary>
        private string UploadPictureAndPost(string path, string username, string password, string message)
        {
            string results = String.Empty;

            byte[] image = File.ReadAllBytes(path);
            string imageText = Encoding.GetEncoding("iso-8859-1").GetString(image);
            string boundary = Guid.NewGuid().ToString();
            string start = "--" + boundary;
            string end = "--" + boundary + "--";

            // Built the same way as in UploadPicture, with "uploadAndPost" appended to the
            // uploadurl setting.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Settings.Default.uploadurl + "uploadAndPost");
            req.PreAuthenticate = true;
            req.AllowWriteStreamBuffering = true;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            req.Method = "POST";

            StringBuilder data = new StringBuilder();

            data.AppendLine(start);
            data.AppendLine("Content-Disposition: file; name=\"media\"; filename=\"" + path + "\"");
            data.AppendLine("Content-Type: image/" + Path.GetExtension(path).ToLower().Substring(1, Path.GetExtension(path).Length - 1));
            data.AppendLine();
            data.AppendLine(imageText);

            data.AppendLine(start);
            data.AppendLine("Content-Disposition: form-data; name=\"username\";");
            data.AppendLine();
            data.AppendLine(username);

            data.AppendLine(start);
            data.AppendLine("Content-Disposition: form-data; name=\"password\";");
            data.AppendLine();
            data.AppendLine(password);

            // This marker opens the message part when one follows; otherwise the closing marker
            // comes right after it.
            data.AppendLine(start);

            // Trim on a null message would throw. Every caller in this class passes a fixed
            // non-empty text, so the message part is always sent.
            if (!string.IsNullOrEmpty(message.Trim()))
            {
                data.AppendLine("Content-Disposition: form-data; name=\"message\";");
                data.AppendLine();
                data.AppendLine(message);
            }

            data.AppendLine(end);

            // Latin-1 again, so the image bytes round-trip as in UploadPicture.
            byte[] fixData = Encoding.GetEncoding("iso-8859-1").GetBytes(data.ToString());

            req.ContentLength = fixData.Length;

            try
            {
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(fixData, 0, fixData.Length);
                    stream.Flush();
                    stream.Close();

                    using (WebResponse response = req.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        results = reader.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                // Same fail form as UploadPicture: the code is the WebExceptionStatus value,
                // written as its name.
                results = "<rsp stat=\"fail\"><err code=\"" + ex.Status + "\" /></rsp>";
            }
            return results;
        }

        /// <summary>
        /// Stretches the overlay over the primary screen at 40% opacity, so the desktop stays
        /// visible under the tint while the user picks an area.
        /// </summary>
        private void SelectArea_Load(object sender, EventArgs e)
        {
            this.Size = Screen.PrimaryScreen.Bounds.Size;
            this.WindowState = FormWindowState.Maximized;
            this.Opacity = 0.4;

            // CreateDirectory also creates any missing parent folders, so the EasyScreenshot
            // folder under Pictures appears on the first run.
            if (Directory.Exists(SelectiveAreaString) == false)
            {
                //generate Selected Area directory 
                Directory.CreateDirectory(SelectiveAreaString);
            }

            if (Directory.Exists(TemporaryImage) == false)
            {
                //generate Temporary directory 
                Directory.CreateDirectory(TemporaryImage);
            }

        }

        /// <summary>
        /// Any button resets the selection to a zero-sized rectangle at the press point, and
        /// Invalidate clears the previous outline.
        /// </summary>
        private void SelectArea_MouseDown(object sender, MouseEventArgs e)
        {
            anchor = e.Location;
            rect = new Rectangle(e.X, e.Y, 0, 0);
            Invalidate();
        }

        /// <summary>
        /// Invalidate runs on every move, even with no button held, so the form repaints
        /// continuously while the pointer moves.
        /// </summary>
        private void SelectArea_MouseMove(object sender, MouseEventArgs e)
        {
            // Example: anchor (100, 50) and cursor (40, 80) give FromLTRB(40, 50, 100, 80), a 60
            // by 30 rectangle whose top-left corner is at (40, 50).
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Only a left-button drag resizes, and the anchor stays at the press point. The
                // rectangle spans from the anchor to the cursor in any direction.
                rect = Rectangle.FromLTRB(Math.Min(anchor.X, e.X), Math.Min(anchor.Y, e.Y), Math.Max(anchor.X, e.X), Math.Max(anchor.Y, e.Y));
            }

            Invalidate();
        }

        /// <summary>
        /// Draws only the outline of rect, in dark red or dark blue and 2 pixels wide.
        /// </summary>
        private void SelectArea_Paint(object sender, PaintEventArgs e)
        {
            // With neither line setting on, no outline is drawn.
            pen = null;

            if (Settings.Default.redline == true)
            {
                pen = new Pen(Color.DarkRed, 2);
            }

            if (Settings.Default.blueline == true)
            {
                // Assigned after the red pen, so blue wins when both settings are on.
                pen = new Pen(Color.DarkBlue, 2);
            }

            // C# allows using on a null reference, so the block is safe to enter when no pen was
            // created.
            using (pen)
            {
                if (pen != null)
                {
                    e.Graphics.DrawRectangle(pen, rect);
                }
            }
        }

        /// <summary>
        /// Right or middle clicks reset rect to zero size in MouseDown without growing it, so they
        /// also end here.
        /// </summary>
        private void SelectArea_MouseUp(object sender, MouseEventArgs e)
        {
            // A click without a drag selects nothing; the overlay stays for a drag or Ctrl+C.
            if (rect.Width == 0 || rect.Height == 0)
            {
                return;
            }

            // Snapshot of the final selection. After Hide the form stops receiving mouse events,
            // so rect no longer changes.
            y = rect.Y;
            x = rect.X;
            width = rect.Width;
            height = rect.Height;

            Size size = rect.Size;

            // The overlay must be off the screen before the copy. The 100 ms pause gives the
            // desktop time to repaint; without it the capture can still show the translucent tint.
            Hide();

            Thread.Sleep(100);
            // Sized exactly to the selection, so the screen copy below fills it completely.
            BMP = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            GFXSS = Graphics.FromImage(BMP);

            // Uses the client coordinates of rect as screen coordinates; they line up because the
            // form is borderless and maximized over the primary screen.
            GFXSS.CopyFromScreen(x, y, 0, 0, size, CopyPixelOperation.SourceCopy);

            Rectangle section = new Rectangle(0, 0, rect.Width, rect.Height);

            // The section spans the whole of BMP, so image is a full separate copy. The plain
            // branch works on image, and the watermark branch works from BMP.
            Bitmap image = BMP.Clone(section, PixelFormat.Format32bppArgb);


            // Credentials stay empty unless the yourtwitter setting is on, and only that setting's
            // upload uses them.
            string username = "";
            string password = "";
            string Answer = "";
            string tempLocation = "";




            if (Settings.Default.yourtwitter == true)
            {
                username = Settings.Default.user;
                password = Settings.Default.pass;
            }

            // SoundPlayer.Play returns at once and plays in the background, so the shutter sound
            // does not hold up saving.
            if (Settings.Default.enableshuttersounds == true)
            {

                SoundPlayer simpleSound = new SoundPlayer(EasyScreenshot_2._3.Properties.Resources.camera);
                simpleSound.Play();

            }

            // Created for both branches but shown only when Prompttosave is on; the filter offers
            // only .jpg.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Jpeg Image|*.jpg";
            saveFileDialog.Title = "Where do you want to save the screenshot?";



            // Plain branch: every output uses the unmarked copy. The watermark branch below is the
            // exact opposite case, so exactly one of the two runs.
            if (Settings.Default.watermark == false)
            {
                if (Settings.Default.Copytoclipboard == true)
                {
                    // The clipboard gets its own copy: under Mono it keeps the bitmap it is
                    // given and reads it when another program asks, after this one is disposed.
                    Clipboard.SetImage(new Bitmap(image));
                }

                if (Settings.Default.Prompttosave == true)
                {
                    // Cancelling the dialog writes nothing and does not stop the other outputs.
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        image.Save(saveFileDialog.FileName, ImageFormat.Jpeg);
                    }
                }

                if (Settings.Default.SavetoES == true)
                {
                    DateTime dateTime = DateTime.Now;
                    // The pattern gives names like year-month-day hour_minute_second. Underscores
                    // replace colons, which Windows file names cannot contain, and names only
                    // change once per second.
                    string date = dateTime.ToString("yyyy-MM-dd HH_mm_ss");

                    string SelectiveArea = SelectiveAreaString + date + ".jpg";
                    image.Save(SelectiveArea, ImageFormat.Jpeg);
                }




                // Each upload needs a file on disk, so the image is saved under Temporary first;
                // the answer is then checked as XML.
                if (Settings.Default.yourtwitter == true || Settings.Default.estwitter == true)
                {
                    //Save image to temporary location

                    DateTime dateTimeSecond = DateTime.Now;
                    string dateSecond = dateTimeSecond.ToString("yyyy-MM-dd HH_mm_ss");

                    string TemporaryFile = TemporaryImage + dateSecond + ".jpg";
                    image.Save(TemporaryFile, ImageFormat.Jpeg);
                    tempLocation = TemporaryFile;

                    // The yourtweet setting picks the endpoint for the user's own account, so at
                    // most one of this branch and the next runs.
                    if (Settings.Default.yourtweet == false && Settings.Default.yourtwitter == true)
                    {
                        Answer = UploadPicture(tempLocation, username, password, "Uploaded by EasyScreenshot 2.3 @ www.shotmaker.example");
                        File.Delete(tempLocation);
                    }

                    if (Settings.Default.yourtweet == true && Settings.Default.yourtwitter == true)
                    {
                        Answer = UploadPictureAndPost(tempLocation, username, password, "Uploaded by EasyScreenshot 2.3 @ www.shotmaker.example");
                        File.Delete(tempLocation);
                    }


                    // Runs independently of the user's own upload, with the esuser and espass
                    // credentials from settings. Its answer overwrites Answer, so when both
                    // uploads run only this second result is reported.
                    if (Settings.Default.estwitter == true)
                    {
                        DateTime dateTime2 = DateTime.Now;
                        string date2 = dateTime2.ToString("yyyy-MM-dd HH_mm_ss");

                        // This can produce the same name as the first temp file within the same
                        // second. That causes no clash: the first file is already deleted by now,
                        // or, when no upload to the user's own account ran, replaced here and
                        // deleted below.
                        string TemporaryFile2 = TemporaryImage + date2 + ".jpg";
                        image.Save(TemporaryFile2, ImageFormat.Jpeg);
                        //Upload the image to EasyScreenshot's twitter.
                        Answer = UploadPictureAndPost(TemporaryFile2, Settings.Default.esuser, Settings.Default.espass, "Uploaded by EasyScreenshot 2.3 @ www.shotmaker.example");
                        File.Delete(TemporaryFile2);
                    }


                    //check the response for success or failure
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser fetches no external DTDs or entities named in
                    // the server's answer.
                    doc.XmlResolver = null;
                    // LoadXml throws XmlException on anything that is not well-formed XML, such as
                    // an empty body, and that exception leaves the handler before the main form is
                    // shown.
                    doc.LoadXml(Answer);

                    // Plain substring tests on the raw text, not attribute checks: the answer
                    // counts as a success when "ok" and "status" both appear anywhere in it.
                    if (Answer.Contains("ok") && Answer.Contains("status"))
                    {
                        // "/rsp" matches only the document element when it is named rsp, so this
                        // loop runs at most once.
                        XmlNodeList rspindex = doc.SelectNodes("/rsp");
                        foreach (XmlNode rsp in rspindex)
                        {
                            // The indexer returns the first child element named mediaurl, or null
                            // when there is none, in which case InnerText throws.
                            string xmlurl = rsp["mediaurl"].InnerText;

                            if (Settings.Default.messagebox == true && Settings.Default.upsuc == true)
                            {
                                switch (MessageBox.Show("The upload was successfull! Do you want to copy the URL to the clipboard?", "Upload was a Success!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
                                {
                                    case DialogResult.Yes:
                                        Clipboard.SetText(xmlurl);
                                        break;
                                    case DialogResult.No:
                                        break;
                                }
                            }

                            if (Settings.Default.tooltip == true && Settings.Default.upsuc == true)
                            {
                                // The main form is looked up by name among open forms; its tray
                                // icon carries the balloon, and the balloon title holds the URL.
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Info;
                                systemtray.Notifications.BalloonTipText = "Your image was successfully uploaded, Click to copy URL to clipboard";
                                systemtray.Notifications.BalloonTipTitle = xmlurl;
                                systemtray.Notifications.ShowBalloonTip(1);
                            }

                        }
                    }

                    // A fail answer built in the catch also matches here, but its code is a
                    // WebExceptionStatus name such as ConnectFailure, so none of the four numeric
                    // checks below match it and nothing is shown.
                    if (Answer.Contains("fail") && Answer.Contains("err code"))
                    {
                        if (Settings.Default.tooltip == true && Settings.Default.upfail == true)
                        {
                            // The four checks are separate if statements on substrings, so one
                            // answer that contains several of these numbers triggers several
                            // notifications.
                            if (Answer.Contains("1002"))
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Error;
                                systemtray.Notifications.BalloonTipText = "Image not found, please contact EasyScreenshot.";
                                systemtray.Notifications.BalloonTipTitle = "Image failed to upload";
                                systemtray.Notifications.ShowBalloonTip(1);
                            }
                            if (Answer.Contains("1003"))
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Error;
                                systemtray.Notifications.BalloonTipText = "Invalid Image type, Please contact EasyScreenshot.";
                                systemtray.Notifications.BalloonTipTitle = "Image failed to upload";
                                systemtray.Notifications.ShowBalloonTip(1);
                            }
                            if (Answer.Contains("1001"))
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Error;
                                systemtray.Notifications.BalloonTipText = "Invalid Twitter username or password";
                                systemtray.Notifications.BalloonTipTitle = "Image failed to upload";
                                systemtray.Notifications.ShowBalloonTip(1);
                            }
                            if (Answer.Contains("1004"))
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Error;
                                systemtray.Notifications.BalloonTipText = "Image larger than 4mb.";
                                systemtray.Notifications.BalloonTipTitle = "Image failed to upload";
                                systemtray.Notifications.ShowBalloonTip(1);
                            }
                        }

                        // Message boxes come after the balloon, so with both settings on the user
                        // gets both for the same error.
                        if (Settings.Default.messagebox == true && Settings.Default.upfail == true)
                        {
                            if (Answer.Contains("1002"))
                            {
                                MessageBox.Show("Image not found.", "Image failed to upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            if (Answer.Contains("1003"))
                            {
                                MessageBox.Show("Invalid Image type.", "Image failed to upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            if (Answer.Contains("1001"))
                            {
                                MessageBox.Show("Invalid Twitter username or password,\n Please check your details on the settings page", "Image failed to upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            if (Answer.Contains("1004"))
                            {
                                MessageBox.Show("Image larger than 4mb.", "Image failed to upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
            }














            // Watermark branch: same outputs and upload sequence as the plain branch, all using
            // the watermarked copy.
            if (Settings.Default.watermark == true)
            {
                string watermarktext = Settings.Default.watertext;
                Font WaterMarkFont = Settings.Default.waterfont;
                SolidBrush WaterMarkColor = new SolidBrush(Settings.Default.watercolor);

                // Draws on a copy, so BMP itself stays unmarked until it is disposed below.
                Bitmap yourBitmap = new Bitmap(BMP);

                Graphics g = Graphics.FromImage(yourBitmap);
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                // The text is drawn once at the top-left corner, in the font and color from
                // settings, with anti-aliasing set just above.
                g.DrawString(watermarktext, WaterMarkFont, WaterMarkColor, new Point(0, 0));

                if (Settings.Default.Copytoclipboard == true)
                {
                    // The clipboard gets its own copy: under Mono it keeps the bitmap it is
                    // given and reads it when another program asks, after this one is disposed.
                    Clipboard.SetImage(new Bitmap(yourBitmap));
                }

                if (Settings.Default.Prompttosave == true)
                {
                    // Cancelling here also leaves no file while the other outputs continue.
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        yourBitmap.Save(saveFileDialog.FileName, ImageFormat.Jpeg);
                    }
                }

                if (Settings.Default.SavetoES == true)
                {
                    DateTime dateTime = DateTime.Now;
                    string date = dateTime.ToString("yyyy-MM-dd HH_mm_ss");

                    string SelectiveArea = SelectiveAreaString + date + ".jpg";
                    yourBitmap.Save(SelectiveArea, ImageFormat.Jpeg);
                }


                // Same temporary-file, upload and delete order as in the plain branch, with the
                // watermarked bitmap saved instead.
                if (Settings.Default.yourtwitter == true || Settings.Default.estwitter == true)
                {//Save image to temporary location

                    DateTime dateTimeSecond = DateTime.Now;
                    string dateSecond = dateTimeSecond.ToString("yyyy-MM-dd HH_mm_ss");

                    string TemporaryFile = TemporaryImage + dateSecond + ".jpg";
                    yourBitmap.Save(TemporaryFile, ImageFormat.Jpeg);
                    tempLocation = TemporaryFile;

                    if (Settings.Default.yourtweet == false && Settings.Default.yourtwitter == true)
                    {
                        Answer = UploadPicture(tempLocation, username, password, "Uploaded by EasyScreenshot 2.3 @ www.shotmaker.example");
                        File.Delete(tempLocation);
                    }

                    if (Settings.Default.yourtweet == true && Settings.Default.yourtwitter == true)
                    {
                        Answer = UploadPictureAndPost(tempLocation, username, password, "Uploaded by EasyScreenshot 2.3 @ www.shotmaker.example");
                        File.Delete(tempLocation);
                    }

                    // The second upload again replaces Answer, so only its result decides the
                    // messages shown below.
                    if (Settings.Default.estwitter == true)
                    {
                        DateTime dateTime2 = DateTime.Now;
                        string date2 = dateTime2.ToString("yyyy-MM-dd HH_mm_ss");

                        // This can produce the same name as the first temp file within the same
                        // second. That causes no clash: the first file is already deleted by now,
                        // or, when no upload to the user's own account ran, replaced here and
                        // deleted below.
                        string TemporaryFile2 = TemporaryImage + date2 + ".jpg";
                        yourBitmap.Save(TemporaryFile2, ImageFormat.Jpeg);
                        //Upload the image to EasyScreenshot's twitter.
                        Answer = UploadPictureAndPost(TemporaryFile2, Settings.Default.esuser, Settings.Default.espass, "Uploaded by EasyScreenshot 2.3 @ www.shotmaker.example");
                        File.Delete(TemporaryFile2);
                    }
                    //check the response for success or failure
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    // Parsed with no resolver, as in the plain branch; a malformed answer throws
                    // here as well.
                    doc.LoadXml(Answer);

                    // Success is tested by substrings, as in the plain branch.
                    if (Answer.Contains("ok") && Answer.Contains("status"))
                    {
                        XmlNodeList rspindex = doc.SelectNodes("/rsp");
                        foreach (XmlNode rsp in rspindex)
                        {
                            string xmlurl = rsp["mediaurl"].InnerText;

                            if (Settings.Default.messagebox == true && Settings.Default.upsuc == true)
                            {
                                switch (MessageBox.Show("The upload was successfull! Do you want to copy the URL to the clipboard?", "Upload was a Success!", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
                                {
                                    case DialogResult.Yes:
                                        Clipboard.SetText(xmlurl);
                                        break;
                                    case DialogResult.No:
                                        break;
                                }
                            }

                            if (Settings.Default.tooltip == true && Settings.Default.upsuc == true)
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Info;
                                systemtray.Notifications.BalloonTipText = "Your image was successfully uploaded, Click to copy URL to clipboard";
                                systemtray.Notifications.BalloonTipTitle = xmlurl;
                                systemtray.Notifications.ShowBalloonTip(1);
                            }

                        }
                    }

                    // Fail answers from the catch match here too but carry no numeric code, so
                    // none of the messages below appear for them.
                    if (Answer.Contains("fail") && Answer.Contains("err code"))
                    {
                        if (Settings.Default.tooltip == true && Settings.Default.upfail == true)
                        {
                            if (Answer.Contains("1002"))
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Error;
                                systemtray.Notifications.BalloonTipText = "Image not found, please contact EasyScreenshot.";
                                systemtray.Notifications.BalloonTipTitle = "Image failed to upload";
                                systemtray.Notifications.ShowBalloonTip(1);
                            }
                            if (Answer.Contains("1003"))
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Error;
                                systemtray.Notifications.BalloonTipText = "Invalid Image type, Please contact EasyScreenshot.";
                                systemtray.Notifications.BalloonTipTitle = "Image failed to upload";
                                systemtray.Notifications.ShowBalloonTip(1);
                            }
                            if (Answer.Contains("1001"))
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Error;
                                systemtray.Notifications.BalloonTipText = "Invalid Twitter username or password";
                                systemtray.Notifications.BalloonTipTitle = "Image failed to upload";
                                systemtray.Notifications.ShowBalloonTip(1);
                            }
                            if (Answer.Contains("1004"))
                            {
                                main systemtray = (main)Application.OpenForms["main"];
                                systemtray.Notifications.BalloonTipIcon = ToolTipIcon.Error;
                                systemtray.Notifications.BalloonTipText = "Image larger than 4mb.";
                                systemtray.Notifications.BalloonTipTitle = "Image failed to upload";
                                systemtray.Notifications.ShowBalloonTip(1);
                            }
                        }

                        if (Settings.Default.messagebox == true && Settings.Default.upfail == true)
                        {
                            if (Answer.Contains("1002"))
                            {
                                MessageBox.Show("Image not found.", "Image failed to upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            if (Answer.Contains("1003"))
                            {
                                MessageBox.Show("Invalid Image type.", "Image failed to upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            if (Answer.Contains("1001"))
                            {
                                MessageBox.Show("Invalid Twitter username or password,\n Please check your details on the settings page", "Image failed to upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                            if (Answer.Contains("1004"))
                            {
                                MessageBox.Show("Image larger than 4mb.", "Image failed to upload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }

                // These three objects exist only in this branch, so they are released here; the
                // shared capture objects are released below for both branches.
                yourBitmap.Dispose();
                g.Dispose();
                WaterMarkColor.Dispose();
            }

            //dispose resources

            BMP.Dispose();
            // Disposed after every use of BMP, including the watermark copy made from it.
            GFXSS.Dispose();

            // Released last; the clipboard got its own copy earlier, so disposing this does not
            // affect it.
            image.Dispose();


            // The main form is found by name; if none is open the cast yields null and Show
            // throws.
            main obj = (main)System.Windows.Forms.Application.OpenForms["main"];
            obj.Show();

            // Closing ends this overlay; each capture needs a new SelectArea.
            Close();
        }

        /// <summary>
        /// Ctrl+C cancels the selection: the overlay closes before any capture and the main form
        /// comes back.
        /// </summary>
        private void SelectArea_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.C && ((e.Modifiers & Keys.Control) == Keys.Control))
            {
                this.Close();

                //show main form
                main obj = (main)System.Windows.Forms.Application.OpenForms["main"];
                obj.Show();
            }
        }

        /// <summary>
        /// Handles no keys; cancelling is done in SelectArea_KeyDown.
        /// </summary>
        private void SelectArea_KeyPress(object sender, KeyPressEventArgs e)
        {
            
        }

    }
}
