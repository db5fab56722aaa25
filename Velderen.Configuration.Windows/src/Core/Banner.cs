using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Velderen.Configuration.Windows.Properties;

namespace Velderen.Configuration.Windows.Core
{
    public partial class Banner : Control
    {
        private string title;
        private string description;

        public Banner()
        {
            InitializeComponent();

            // The right image is placed from the right edge, so the control must repaint fully on
            // resize. Double buffering avoids flicker.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer,
                     true);
        }

        /// <summary>
        /// Both images are drawn at 145 x 58, which matches the banner height set in the form
        /// designer.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            pe.Graphics.Clear(Color.White);
            pe.Graphics.DrawImage(Resources.banner_left, new Rectangle(0, 0, 145, 58));
            pe.Graphics.DrawImage(Resources.banner_right, new Rectangle(ClientSize.Width - 145, 0, 145, 58));

            pe.Graphics.DrawLine(Pens.SteelBlue, 0, ClientSize.Height - 1, ClientSize.Width, ClientSize.Height - 1);

            pe.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

            if (string.IsNullOrEmpty(title) == false)
            {
                using (Font font = new Font("Tahoma", 17.0f, FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    // NoWrap clips a long title rather than moving it onto the description line.
                    using (StringFormat format = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap))
                    {
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;

                        Rectangle area = ClientRectangle;
                        area.Y += 5;
                        area.Height = 20;
                        // The text starts at x 99 and ends 101 px before the right edge. At a
                        // width of 784 the box runs from 99 to 683.
                        area.X += 99;
                        area.Width -= 200;
                        pe.Graphics.DrawString(title, font, Brushes.Black, area, format);
                    }
                }
            }

            if (string.IsNullOrEmpty(description) == false)
            {
                using (Font font = new Font("Tahoma", 12.0f, FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    using (
                        StringFormat format = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap)
                        )
                    {
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;

                        Rectangle area = ClientRectangle;
                        // The description is placed 27 px down, just below the 20 px title band
                        // that starts at 5.
                        area.Y += 27;
                        area.Height = 20;
                        area.X += 100;
                        area.Width -= 200;
                        pe.Graphics.DrawString(description, font, Brushes.SteelBlue, area, format);
                    }
                }
            }
        }

        #region Public Properties
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Repaints only when the value actually changes. A null or empty title is simply
                // not drawn.
                if (title != value)
                {
                    title = value;
                    Invalidate();
                }
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (description != value)
                {
                    description = value;
                    Invalidate();
                }
            }
        }
        #endregion
    }
}
