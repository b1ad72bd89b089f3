using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Zalrirel.Tests
{
    static class Ui
    {
        /// <summary>
        /// Runs action and closes each modal message box it opens, as a user would.
        /// </summary>
        public static void ClosingMessageBoxes(Action action)
        {
            bool done = false;
            var closer = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                        form.BeginInvoke(new Action(form.Close));
                    Thread.Sleep(200);
                }
            });
            closer.Start();
            try
            {
                action();
            }
            finally
            {
                Volatile.Write(ref done, true);
                closer.Join();
            }
        }
    }
}
