/*
 * Shows an empty field instead of zero, and the constructor applies this once to the starting
 * value.
 */
using System.Windows.Forms;

namespace Gardavan.UI.View
{
    public class EmptyNumericUpDown : NumericUpDown
    {
        public EmptyNumericUpDown()
        {
            this.UpdateEditText();
        }

        protected override void UpdateEditText()
        {
            // Decimal equality means 0.00 also counts as zero.
            if (this.Value == 0M)
            {
                this.Text = "";
            }
            else
            {
                this.Text = Value.ToString();
            }
        }
    }
}
