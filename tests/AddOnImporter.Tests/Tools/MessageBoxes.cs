/*
 * Runs an action while a WinForms timer, every 50 ms, closes each open modal message box form and
 * records its text, found by type name and read from a private field through reflection. The
 * returned list holds the texts in the order the boxes were closed and is empty when none
 * appeared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AddOnImporter.Tests.Tools
{
    /// <summary>Closes the message boxes the code under test shows, as a user clicking OK would, and keeps their texts.</summary>
    internal static class MessageBoxes
    {
        public static List<string> CloseWhile(Action action)
        {
            var texts = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The forms are copied to a list first because closing one changes
                    // Application.OpenForms while it is being enumerated.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                // The timer ticks on the UI thread, so its ticks are handled inside the message
                // loop of any modal box the action opens.
                action();
            }
            return texts;
        }
    }
}
