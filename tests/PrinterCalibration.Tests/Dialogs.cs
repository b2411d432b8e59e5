using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using PrinterCalibration;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// Answers the program's message boxes as a user would: each modal frmMessageBox that opens is
    /// recorded (title and texts) and closed with the next answer (OK when none is left); modeless
    /// notices are recorded only. Works while a message loop runs (a modal dialog or Pump).
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Queue<DialogResult> m_Answers;
        private readonly HashSet<Form> m_Seen = new HashSet<Form>();
        private readonly Timer m_Timer = new Timer();

        public readonly List<string> Shown = new List<string>();

        /// <summary>Each message box seen, in the order it opened.</summary>
        public readonly List<Form> Boxes = new List<Form>();

        public Dialogs(params DialogResult[] answers)
        {
            m_Answers = new Queue<DialogResult>(answers);
            m_Timer.Interval = 20;
            m_Timer.Tick += (sender, e) => Answer();
            m_Timer.Start();
        }

        private void Answer()
        {
            foreach (Form form in new List<Form>(ToForms(Application.OpenForms)))
            {
                if (!(form is frmMessageBox) || !form.Visible || m_Seen.Contains(form))
                {
                    continue;
                }
                m_Seen.Add(form);
                StringBuilder text = new StringBuilder(form.Text);
                foreach (Control c in form.Controls)
                {
                    text.Append('|').Append(c.Text);
                }
                Shown.Add(text.ToString());
                Boxes.Add(form);
                if (form.Modal)
                {
                    form.DialogResult = m_Answers.Count > 0 ? m_Answers.Dequeue() : DialogResult.OK;
                }
            }
        }

        private static IEnumerable<Form> ToForms(FormCollection forms)
        {
            foreach (Form form in forms)
            {
                yield return form;
            }
        }

        /// <summary>True when a shown dialog holds this text (for example "No.2504").</summary>
        public bool Showed(string text)
        {
            return Shown.Exists(s => s.Contains(text));
        }

        /// <summary>Runs the message loop for a while, as the program's idle time would.</summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>Runs the message loop until done holds, for 20 s at the most; returns done.</summary>
        public static bool PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                Pump(20);
            }
            return done();
        }

        public void Dispose()
        {
            m_Timer.Stop();
            m_Timer.Dispose();
        }
    }
}
