using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Zalrirel.Tests
{
    static class Ui
    {
        /// <summary>
        /// Runs action and answers each modal form that isDialog picks, as a user would.
        /// </summary>
        public static void Answering(Func<Form, bool> isDialog, Action<Form> answer, Action action)
        {
            bool done = false;
            var answered = new HashSet<Form>();
            var closer = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(isDialog).ToArray())
                    {
                        if (answered.Add(form))
                            form.BeginInvoke(new Action(() => answer(form)));
                    }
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

        /// <summary>
        /// Runs action and closes each message box it opens; returns their captions.
        /// </summary>
        public static List<string> ClosingMessageBoxes(Action action)
        {
            var captions = new List<string>();
            Answering(f => f.GetType().Name == "MessageBoxForm", f => { captions.Add(f.Text); f.Close(); }, action);
            return captions;
        }

        public static T Find<T>(Control root) where T : Control
        {
            return root as T ?? root.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// Raises a control's event through its protected On... method, as the control does for
        /// input.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs args)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null).Invoke(control, new object[] { args });
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Lets the window's messages, and the work posted to a WindowThreadContext, run until
        /// condition holds.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            return StandIn.Until(() =>
            {
                Application.DoEvents();
                (SynchronizationContext.Current as WindowThreadContext)?.RunPosted();
                return condition();
            }, milliseconds);
        }

        /// <summary>
        /// Holds what is posted to the test's thread until Until runs it there. Mono's
        /// WindowsFormsSynchronizationContext posts to the first thread that made a control, and
        /// the tests run on several threads.
        /// </summary>
        public class WindowThreadContext : SynchronizationContext
        {
            private readonly System.Collections.Concurrent.ConcurrentQueue<Action> _Posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _Posted.Enqueue(() => d(state));
            }

            public void RunPosted()
            {
                while (_Posted.TryDequeue(out Action action))
                    action();
            }
        }
    }
}
