using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using EasyScreenshot_2._3.Properties;

namespace EasyScreenshot_2._3
{
    /// <summary>
    /// The main window: a button that opens the selection overlay, the settings page, and the tray
    /// icon through which SelectArea reports uploads.
    /// </summary>
    public class main : Form
    {
        private IContainer components = null;

        /// <summary>
        /// SelectArea sets the balloon text, title and icon of this tray icon after an upload.
        /// </summary>
        public NotifyIcon Notifications;
        private Button SelectAreaButton;
        private PropertyGrid SettingsGrid;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectArea));
            this.Notifications = new NotifyIcon(this.components);
            this.SelectAreaButton = new Button();
            this.SettingsGrid = new PropertyGrid();
            this.SuspendLayout();
            // 
            // Notifications
            // 
            this.Notifications.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Notifications.Text = "Screenshot tool";
            this.Notifications.Visible = true;
            this.Notifications.BalloonTipClicked += new System.EventHandler(this.Notifications_BalloonTipClicked);
            // 
            // SelectAreaButton
            // 
            this.SelectAreaButton.Dock = System.Windows.Forms.DockStyle.Top;
            this.SelectAreaButton.Name = "SelectAreaButton";
            this.SelectAreaButton.Size = new System.Drawing.Size(384, 40);
            this.SelectAreaButton.Text = "Select Area";
            this.SelectAreaButton.Click += new System.EventHandler(this.SelectAreaButton_Click);
            // 
            // SettingsGrid
            // 
            this.SettingsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SettingsGrid.Name = "SettingsGrid";
            this.SettingsGrid.SelectedObject = Settings.Default;
            this.SettingsGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.SettingsGrid_PropertyValueChanged);
            // 
            // main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 480);
            this.Controls.Add(this.SettingsGrid);
            this.Controls.Add(this.SelectAreaButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "main";
            this.Text = "Screenshot tool";
            this.ResumeLayout(false);
        }

        public main()
        {
            InitializeComponent();
        }

        private void SelectAreaButton_Click(object sender, EventArgs e)
        {
            // The overlay captures what lies under it, so this window leaves the screen first;
            // SelectArea shows it again when the capture is done or cancelled.
            Hide();
            SelectArea selectArea = new SelectArea();
            selectArea.Show();
        }

        private void SettingsGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Mono saves a setting that still holds its default as an empty value, which reads
            // back as an empty text or colour; setting each one to itself saves its value.
            foreach (SettingsProperty property in Settings.Default.Properties)
            {
                Settings.Default[property.Name] = Settings.Default[property.Name];
            }
            Settings.Default.Save();
        }

        private void Notifications_BalloonTipClicked(object sender, EventArgs e)
        {
            // Only the success balloon has the Info icon, and its title is the uploaded image's URL.
            if (Notifications.BalloonTipIcon == ToolTipIcon.Info)
            {
                Clipboard.SetText(Notifications.BalloonTipTitle);
            }
        }

    }
}
