using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives modal windows the way a user would: while start() runs its message loop, a timer
    /// tries each step in turn until it returns true. Past the deadline every open window is
    /// closed and the test fails.
    /// </summary>
    static class FormDriver
    {
        public static void Run(Action start, params Func<bool>[] steps)
        {
            int next = 0;
            Stopwatch watch = Stopwatch.StartNew();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                if (watch.Elapsed.TotalSeconds > 30)
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                        form.Close();
                }
                else if (next < steps.Length && steps[next]())
                {
                    next++;
                }
            };
            timer.Start();
            try
            {
                start();
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Equal(steps.Length, next);
        }

        /// <summary>The visible window of that type, or null.</summary>
        public static T Find<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible);
        }

        public static T Control<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static void Click(Control parent, string name)
        {
            Control<Button>(parent, name).PerformClick();
        }
    }
}
