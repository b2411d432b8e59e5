using System;
using System.Windows.Forms;

namespace PrinterCalibration
{
    public partial class CBMNumericUpDown : NumericUpDown
    {
        public CBMNumericUpDown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text left empty when focus leaves is restored to the current Value.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                this.Text = this.Value.ToString();
            }
            base.OnLeave(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Empty text and a lone '-' (the start of a negative number) are allowed while
            // editing. Unparsable text reverts to Value, which catches a second '-' or '.' that
            // the key filter lets through.
            if ((string.IsNullOrEmpty(this.Text) == false) && this.Text != "-")
            {
                decimal tmp = new decimal();
                if (decimal.TryParse(this.Text, out tmp) == false)
                {
                    this.Text = this.Value.ToString();
                }
            }
            base.OnTextChanged(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Only digits and backspace are allowed, plus '-' when Minimum is negative and '.'
            // when DecimalPlaces is not zero.
            if (!Char.IsDigit(e.KeyChar)) e.Handled = true;
            switch (e.KeyChar)
            {
                case (char)Keys.Back:       //BackSpace do not change.
                    e.Handled = false;
                    break;
                case '-':
                    if (this.Minimum < 0) e.Handled = false;
                    break;
                case '.':
                    if (this.DecimalPlaces != 0) e.Handled = false;
                    break;
                default:
                    break;
            }
            base.OnKeyPress(e);
        }
    }
}
