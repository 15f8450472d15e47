// Stand-in for the DSkin UI library (DSkin.dll), which no package registry serves. Each skinned
// control derives from the nearest Windows Forms control and keeps only the members MiviVio calls;
// BitmapHelper does the real pixel work.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DSkin.DirectUI;
using DSkin.Menus;

namespace DSkin
{
    public delegate void DuiMouseEventHandler(object sender, DuiMouseEventArgs e);
}

namespace DSkin.Menus
{
    /// <summary>A custom button of the form's caption, raised through SystemButtonMouseClick.</summary>
    public class SystemButton
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
    }
}

namespace DSkin.Forms
{
    public class SystemButtonMouseClickEventArgs : EventArgs
    {
        public SystemButtonMouseClickEventArgs(SystemButton button)
        {
            Button = button;
        }

        public SystemButton Button { get; private set; }
    }

    public class DSkinForm : Form
    {
        private readonly List<SystemButton> _systemButtons = new List<SystemButton>();

        public event EventHandler<SystemButtonMouseClickEventArgs> SystemButtonMouseClick;

        public List<SystemButton> SystemButtons
        {
            get { return _systemButtons; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The caption buttons are drawn as plain buttons at the top right of the client area.
            foreach (var sb in _systemButtons)
            {
                var button = new Button { Name = sb.Name, Text = sb.Text, Size = sb.Size, Anchor = AnchorStyles.Top | AnchorStyles.Right };
                button.Location = new Point(ClientSize.Width + sb.Location.X, sb.Location.Y);
                var raised = sb;
                button.Click += delegate
                {
                    if (SystemButtonMouseClick != null) SystemButtonMouseClick(this, new SystemButtonMouseClickEventArgs(raised));
                };
                Controls.Add(button);
                button.BringToFront();
            }
            base.OnLoad(e);
        }
    }
}

namespace DSkin.Common
{
    public static class BitmapHelper
    {
        /// <summary>Copies the given rectangle of the image into a new bitmap of the rectangle's size.</summary>
        public static Bitmap CutImage(Image image, Rectangle rect)
        {
            var bitmap = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.DrawImage(image, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
            }
            return bitmap;
        }

        /// <summary>The mean red, green and blue of every pixel of the image.</summary>
        public static Color GetImageAverageColor(Image image)
        {
            using (var bitmap = new Bitmap(image))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var pixels = new int[bitmap.Width * bitmap.Height];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * bitmap.Width, bitmap.Width);
                }
                bitmap.UnlockBits(data);
                long r = 0, g = 0, b = 0;
                foreach (var p in pixels)
                {
                    r += (p >> 16) & 0xff;
                    g += (p >> 8) & 0xff;
                    b += p & 0xff;
                }
                long n = Math.Max(pixels.Length, 1);
                return Color.FromArgb((int)(r / n), (int)(g / n), (int)(b / n));
            }
        }
    }
}

namespace DSkin.DirectUI
{
    public class DuiMouseEventArgs : MouseEventArgs
    {
        public DuiMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
            : base(button, clicks, x, y, delta)
        {
        }
    }

    public class DuiButton : Button
    {
        private Image _normalImage;

        public new event DuiMouseEventHandler MouseClick;

        public Image NormalImage
        {
            get { return _normalImage; }
            set { _normalImage = value; Image = value; }
        }

        public Image HoverImage { get; set; }

        public Image PressedImage { get; set; }

        protected override void OnMouseEnter(EventArgs e)
        {
            Image = HoverImage ?? _normalImage;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            Image = _normalImage;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            Image = PressedImage ?? _normalImage;
            base.OnMouseDown(mevent);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            var p = PointToClient(MousePosition);
            if (MouseClick != null) MouseClick(this, new DuiMouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }
    }

    public class DuiLabel : Label
    {
        public DuiLabel()
        {
            BackColor = Color.Transparent;
        }

        public new event DuiMouseEventHandler MouseClick;

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            var p = PointToClient(MousePosition);
            if (MouseClick != null) MouseClick(this, new DuiMouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }
    }
}

namespace DSkin.Controls
{
    public class DSkinLabel : Label { }

    public class DSkinButton : Button { }

    public class DSkinCheckBox : CheckBox { }

    public class DSkinRadioButton : RadioButton { }

    public class DSkinPanel : Panel { }

    public class DSkinTextBox : TextBox { }

    public class DSkinNumericUpDown : NumericUpDown { }

    public class DSkinDataGridView : DataGridView { }

    public class DSkinTabControl : TabControl { }

    public class DSkinTabPage : TabPage { }

    /// <summary>Hosts a standard control inside the skinned layout.</summary>
    public class ControlHost : Panel { }

    public class DSkinContextMenuStrip : ContextMenuStrip
    {
        public DSkinContextMenuStrip(IContainer container) : base(container) { }
    }

    public class DSkinTrackBar : TrackBar
    {
        public DSkinTrackBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }
    }

    /// <summary>A surface that holds the DirectUI buttons and labels.</summary>
    public class DSkinBaseControl : Panel
    {
        public DSkinBaseControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }
    }

    /// <summary>Dragging it moves the form it stands on.</summary>
    public class DSkinDragBar : Panel
    {
        private Point _grip;

        public DSkinDragBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _grip = e.Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var form = FindForm();
            if (e.Button == MouseButtons.Left && form != null)
            {
                form.Location = new Point(form.Location.X + e.X - _grip.X, form.Location.Y + e.Y - _grip.Y);
            }
            base.OnMouseMove(e);
        }
    }

    /// <summary>A column of tab items; checking an item selects its page.</summary>
    public class DSkinTabBar : FlowLayoutPanel
    {
        public DSkinTabBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
        }

        public ControlCollection Items
        {
            get { return Controls; }
        }
    }

    public class DSkinTabItem : RadioButton
    {
        public DSkinTabItem()
        {
            Appearance = Appearance.Button;
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            ImageAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleLeft;
        }

        /// <summary>The page this item selects; null for a group heading.</summary>
        public TabPage TabPage { get; set; }

        public Color HoverColor
        {
            get { return FlatAppearance.MouseOverBackColor; }
            set { FlatAppearance.MouseOverBackColor = value; }
        }

        public Color PressColor
        {
            get { return FlatAppearance.CheckedBackColor; }
            set { FlatAppearance.CheckedBackColor = FlatAppearance.MouseDownBackColor = value; }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            var tabs = TabPage == null ? null : TabPage.Parent as TabControl;
            if (Checked && tabs != null)
            {
                tabs.SelectedTab = TabPage;
            }
            base.OnCheckedChanged(e);
        }
    }
}
