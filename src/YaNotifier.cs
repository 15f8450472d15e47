using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MiviVio
{
    /// <summary>
    /// A small note at the bottom right of the screen. Making it visible shows IconText for a few
    /// seconds.
    /// </summary>
    public class YaNotifier : Component
    {
        private readonly Form _note = new Form
        {
            FormBorderStyle = FormBorderStyle.None,
            ShowInTaskbar = false,
            TopMost = true,
            StartPosition = FormStartPosition.Manual,
            Size = new Size(300, 60)
        };
        private readonly Label _text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Timer _hide = new Timer { Interval = 4000 };

        public YaNotifier(IContainer container)
        {
            container.Add(this);
            _note.Controls.Add(_text);
            _hide.Tick += delegate { Visible = false; };
        }

        public string IconText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        public bool Visible
        {
            get { return _note.Visible; }
            set
            {
                if (value)
                {
                    var area = Screen.PrimaryScreen.WorkingArea;
                    _note.Location = new Point(area.Right - _note.Width, area.Bottom - _note.Height);
                    _note.Show();
                    _hide.Start();
                }
                else
                {
                    _hide.Stop();
                    _note.Hide();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _hide.Dispose();
                _note.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
