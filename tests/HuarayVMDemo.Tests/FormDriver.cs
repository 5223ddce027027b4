/*
 * Drives a real MainForm on the test thread as a user would, reaching its private controls by
 * field name through reflection. Every interaction pumps the message loop with
 * Application.DoEvents, because the form's handlers, and any work posted back to the UI thread,
 * only run while messages are processed. Modal prompts are caught by a WinForms timer that fires
 * inside the prompt's own message loop.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CameraSdk;
using HuarayVMDemo.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HuarayVMDemo.Tests
{
    /// <summary>Shows a MainForm and drives it as a user would: clicks, prompts, waits.</summary>
    internal sealed class FormDriver : IDisposable
    {
        public readonly MainForm Form = new MainForm();

        public FormDriver()
        {
            Form.Show();
            Application.DoEvents();
        }

        public string Log => Get<TextBox>("txtLog").Text;

        public T Get<T>(string field)
        {
            // GetField returns null for an unknown name, so a misspelt field fails here with a
            // NullReferenceException, and a wrong T fails the cast.
            return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public void Click(string button)
        {
            var b = Get<Button>(button);
            // Assumes the button sits in a container on a TabPage. Selecting that tab makes the
            // button visible, which PerformClick needs before it raises Click.
            var page = (TabPage)b.Parent.Parent;
            ((TabControl)page.Parent).SelectedTab = page;
            Application.DoEvents();
            b.PerformClick();
            Application.DoEvents();
        }

        /// <summary>Clicks and returns the text of the message box that the click shows, closing it.</summary>
        public string ClickForPrompt(string button)
        {
            string text = null;
            // This timer ticks on the UI thread even while Click is blocked in a modal dialog,
            // because that dialog keeps pumping messages.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copies OpenForms first, because closing a form changes the collection in the
                // middle of the loop.
                foreach (Form f in new ArrayList(Application.OpenForms))
                {
                    if (f == Form) continue;
                    foreach (FieldInfo fi in f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                    {
                        // Joins every private string field of each other open form. If no prompt
                        // opens, text stays null.
                        if (fi.FieldType == typeof(string)) text += fi.GetValue(f);
                    }
                    timer.Stop();
                    f.Close();
                }
            };
            timer.Start();
            Click(button);
            timer.Dispose();
            return text;
        }

        public void Connect(int index)
        {
            Click("btnRefreshDevices");
            Get<ComboBox>("cmbDeviceList").SelectedIndex = index;
            Click("btnConnectCamera");
        }

        public bool WaitFor(Func<bool> condition, int timeoutMs = 3000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                // With the default 3000 ms and 20 ms sleeps, this makes at most about 150 polls.
                // The condition is checked before the deadline, so a late true result is still
                // returned.
                if (DateTime.UtcNow > end) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public void Pump(int ms)
        {
            // The condition never holds, so this just pumps messages for the full time.
            WaitFor(() => false, ms);
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            // Virtual cameras keep their settings; fresh ones are found by the next test.
            DeviceSystem.Unplug("VC0000");
            DeviceSystem.Unplug("VC0001");
        }
    }
}
