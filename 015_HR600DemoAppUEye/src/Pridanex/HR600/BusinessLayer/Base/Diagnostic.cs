/*
 * A dialog for entering a positive duration number and reporting progress on it. Start raises
 * StartDurationNumber with the value accepted when the text box lost focus. Cancel hides the form
 * and raises EndDurationNumber with 0. The two update methods marshal onto the UI thread before
 * raising ActualDurationNumber or showing a value.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Pridanex.HR600.BusinessLayer.Base
{
    public partial class Diagnostic : Form
    {
        public Diagnostic()
        {
            InitializeComponent();
        }

        public event Action<int> StartDurationNumber;
        public event Action<int> EndDurationNumber;
        public event Action<int> ActualDurationNumber;
        public int _numberDurationSet;

        public void SetActualDurationNumber(int number)
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the call on the UI thread and returns at once, so handlers
                // run after this method has returned.
                BeginInvoke(new Action<int>(SetActualDurationNumber), number);
                return;
            }
            if (ActualDurationNumber != null) 
                ActualDurationNumber(number);
        }

        private void StartButtonClick(object sender, EventArgs e)
        {
            if (_numberDurationSet <= 0)
            {
                return;
            }
            if (StartDurationNumber != null) 
                StartDurationNumber(_numberDurationSet);
        }

        private void SetDurationNoTextBoxLeave(object sender, EventArgs e)
        {
            int number;
            string text = setDurationNoTextBox.Text;
            // The leading-digit check rejects input TryParse would accept, such as " 5" or "-5".
            // "12" stores 12, while "-5" or an overflowing "99999999999" clears the box and keeps
            // the previous number.
            if(text.Length > 0 && Char.IsDigit(text[0]) && int.TryParse(text, out number))
            {
                _numberDurationSet = number;
            }
            else
            {
                setDurationNoTextBox.Clear();
            }
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            Hide();
            if (EndDurationNumber != null) 
                EndDurationNumber(0);
        }

        public void OnActualDurationNumber(int obj)
        {
            if (actualNoDurationTextBox.InvokeRequired)
            {
                actualNoDurationTextBox.BeginInvoke(new Action<int>(OnActualDurationNumber), obj);
                return;
            }
            actualNoDurationTextBox.Text = obj.ToString(CultureInfo.InvariantCulture);
        }
    }
}
