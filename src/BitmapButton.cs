/*
 * A button that paints itself from two PNG images embedded in the assembly instead of the standard
 * look. The constructor stores the owning form, loads the images through Create and adds itself to
 * that form's controls. The mouse overrides update flags and invalidate the control, so OnPaint
 * redraws it. OnPaint shows the ON image while pressed, or while switched on in toggle mode, and
 * otherwise the OFF image, each drawn at the OFF image's size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace RC808Edit
{
    internal class BitmapButton : Button
    {
        /// <summary>
        /// Set only by the parameterized constructor; Create reports load errors through it.
        /// </summary>
        private Form1 parent;               // Parent form

        public string sName;
        private Image imgOFF = null;
        private Image imgON = null;
        private Image imgOver = null;

        private bool bInRegion = false;     // True when inside region

        public bool bPressed = false;
        /// <summary>
        /// OnPaint reads this only when bToggle is true; Create resets it to false.
        /// </summary>
        public bool bON = false;
        public bool bToggle = false;

        public BitmapButton() { }           // Default constructor

        public BitmapButton(Form1 frm, string onimage, string offimage, bool toggle)
        {
            // Must be assigned before Create, because Create's error path calls
            // parent.WARN_MESSAGE.
            parent = frm;
            Create(onimage, offimage, toggle);
            parent.Controls.Add(this);
        }               // Constructor with params

        public void Create(string onimage, string offimage, bool toggle)
        {
            Assembly thisExe = Assembly.GetExecutingAssembly();
            try
            {
                // The name "play", for example, becomes "RC808Edit.Resources.play.png".
                string st1 = "RC808Edit.Resources."+ onimage + ".png";
                string st2 = "RC808Edit.Resources." + offimage + ".png";
                // A missing resource yields a null stream, and the Bitmap constructor then throws,
                // which lands in the catch.
                Bitmap file1 = new Bitmap(thisExe.GetManifestResourceStream(st1));
                Bitmap file2 = new Bitmap(thisExe.GetManifestResourceStream(st2));
                // Both fields are assigned only after both bitmaps load, so a failure leaves them
                // unchanged.
                imgON = file1;
                imgOFF = file2;
            }
            catch (Exception EXC)
            {
                parent.WARN_MESSAGE(EXC.ToString());
            }
            

            bToggle = toggle;
            bON = false;
        }           // Create the button

        protected override void OnMouseDown(MouseEventArgs e)
        {
            bPressed = true;
            // Queues a repaint so OnPaint sees the new pressed state.
            this.Invalidate();
            base.OnMouseDown(e);
        }           // Redefine mouse down

        protected override void OnMouseUp(MouseEventArgs e)
        {
            bPressed = false;
            this.Invalidate();
            base.OnMouseUp(e);
        }             // Redefine mouse up

        protected override void OnMouseEnter(EventArgs e)
        {
            bInRegion = true;
            this.Invalidate();
            base.OnMouseEnter(e);
        }           // Handle mouse enter

        protected override void OnMouseLeave(EventArgs e)
        {
            bInRegion = false;
            this.Invalidate();
            base.OnMouseLeave(e);
        }          // Handle mouse leave

        protected override void OnPaint(PaintEventArgs e)
        {
            // The order of these branches sets priority: pressed comes first, then the toggle
            // state, then the OFF image.
            if (bPressed && imgON != null)
            {
                e.Graphics.DrawImage(imgON, 0, 0, imgOFF.Width, imgOFF.Height);
            }
            else if (bToggle && bON && imgON != null)
            {
                e.Graphics.DrawImage(imgON, 0, 0, imgOFF.Width, imgOFF.Height);
            }
            else if(imgOFF != null)
            {
                e.Graphics.DrawImage(imgOFF, 0, 0, imgOFF.Width, imgOFF.Height);
            }
        }           // Repaint the button

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
        }           // Define initial background
    }
}
