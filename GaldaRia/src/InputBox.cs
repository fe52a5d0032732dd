/*
 * Builds a fixed-size dialog with a prompt, a text box prefilled from the caller's value and OK
 * and Cancel buttons, shows it modally, and writes the edited text back through the ref parameter
 * only when the dialog closes with OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GaldaRia
{
    /// <summary>
    /// A small modal dialog that asks for one line of text.
    /// </summary>
    public static class InputBox
    {
        /// <summary>
        /// The text box starts with <paramref name="value"/>; on OK it takes the text entered.
        /// </summary>
        public static DialogResult Show(string title, string prompt, ref string value)
        {
            // ShowDialog does not dispose the form when it closes, so the using block frees the
            // form and its controls once the result has been read.
            using (var form = new Form())
            {
                var label = new Label { Text = prompt, Location = new Point(9, 12), Size = new Size(372, 20) };
                var textBox = new TextBox { Text = value, Location = new Point(12, 36), Size = new Size(372, 20) };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(228, 72), Size = new Size(75, 23) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(309, 72), Size = new Size(75, 23) };

                form.Text = title;
                form.ClientSize = new Size(396, 107);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.Controls.AddRange(new Control[] { label, textBox, ok, cancel });
                // Enter presses OK and Escape presses Cancel, and each button's DialogResult
                // closes the form with that value.
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                var result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    value = textBox.Text;
                }
                return result;
            }
        }
    }
}
