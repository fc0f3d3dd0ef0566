/*
 * A button that swaps its background image, icon and text colour between active, inactive and
 * disabled looks. Callers set the image properties, then call setActive to switch between active
 * and inactive, or setEnable to enable or disable it. Setting either inactive image applies the
 * inactive look at once, so the latest inactive assignment is shown straight away.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Gardavan.UI.Views
{
    public class CustomButton : Button
    {
        public CustomButton()
        {
            this.Font = new Font("Segoe UI Black", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.ForeColor = inactiveForeColor;
            this.AutoEllipsis = true;
            this.UseCompatibleTextRendering = true;
        }

        
        private static Color activeForeColor = Color.White;
        /// <summary>
        /// Shared by all instances and used for the inactive, disabled and re-enabled states, so
        /// only setActive(true) shows white text.
        /// </summary>
        private static Color inactiveForeColor = Color.FromArgb(102, 102, 102);

        public Image ActiveImage
        {
            get { return activeImage; }
            set { activeImage = value; }
        }

        public Image ActiveBackgroundImage
        {
            get { return activeBackgroundImage; }
            set { activeBackgroundImage = value; }
        }

        public Image InactiveImage
        {
            get { return inactiveImage; }
            set
            {
                inactiveImage = value;
                // Resets the whole inactive look, overwriting the background and the text colour
                // too, even if the button was active.
                setActive(false);
            }
        }

        public Image InactiveBackgroundImage
        {
            get { return inactiveBackgroundImage; }
            set
            {
                inactiveBackgroundImage = value;
                setActive(false);
                
            }
        }

        public Image DisableBackgroundImage
        {
            get { return disableBackgroundImage; }
            set
            {
                // Unlike the inactive setters, this does not repaint; it takes effect only on the
                // next setEnable(false).
                disableBackgroundImage = value;
            }
        }


       public void setEnable(bool enable)
        {
            this.Enabled=enable;
            if (enable)
            {
                // Re-enabling returns to the inactive background but leaves Image unchanged, so an
                // active icon stays shown.
                this.BackgroundImage = inactiveBackgroundImage;
            }
            else {
                this.BackgroundImage = disableBackgroundImage;
            }
            this.ForeColor = inactiveForeColor;
        }
        public void setActive(bool active)
        {
            if (active)
            {
                this.BackgroundImage = activeBackgroundImage;
                this.Image = activeImage;
                this.ForeColor = activeForeColor;
            }
            else
            {
                this.BackgroundImage = inactiveBackgroundImage;
                this.Image = inactiveImage;
                this.ForeColor = inactiveForeColor;
            }
        }
        private Image activeImage;
        private Image activeBackgroundImage;
        private Image inactiveImage;
        private Image inactiveBackgroundImage;
        private Image disableBackgroundImage;
    }
}
