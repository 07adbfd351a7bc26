/*
 * Drives a modal dialog from a test. A WinForms timer ticks on the same thread inside the dialog's
 * message loop, finds the newest open form and runs the test's actions on it while the call that
 * opened the dialog waits. A failure in the actions aborts the dialog and is rethrown after that
 * call returns.
 */
using System;
using System.Windows.Forms;

namespace DrariLix.Data.Tests
{
    /// <summary>Acts on the dialog that a call opens, from a timer of its message loop.</summary>
    internal static class Dialogs
    {
        public static T Run<T>(Func<T> open, Action<Form> act)
        {
            Exception failure = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Ticks that come before the dialog is shown do nothing, so the timer keeps
                // polling every 100 ms.
                if (Application.OpenForms.Count == 0)
                    return;
                // Stopped before acting, so a later tick cannot run the actions a second time.
                timer.Stop();
                Form dialog = Application.OpenForms[Application.OpenForms.Count - 1];
                try
                {
                    act(dialog);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    // Setting a DialogResult closes a modal form, so open() returns instead of
                    // blocking the test.
                    dialog.DialogResult = DialogResult.Abort;
                }
            };
            timer.Start();
            T result = open();
            timer.Dispose();
            if (failure != null)
                throw new Exception("Acting on the dialog failed", failure);
            return result;
        }

        public static T Find<T>(Form dialog, string name) where T : Control
        {
            // Searches nested containers too; an unknown name throws IndexOutOfRangeException on
            // the empty result.
            return (T)dialog.Controls.Find(name, true)[0];
        }
    }
}
