/*
 * Tests the launcher's dialog and text view by driving them as a user would, each test running on
 * the shared window thread through Ui.Run. Ask polls with a timer for the visible box and hands it
 * to the test's action while Dialog.ask waits for an answer. Notes subclasses the text view to
 * reach its protected mouse handlers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Launcher.Tests
{
    public class ThemeTests
    {
        // Opens the box through ask and, once it shows, acts on it as a user would.
        static bool Ask(Form owner, Action<Form> act)
        {
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.OfType<Dialog.Box>().FirstOrDefault(f => f.Visible);
                    // Stopping first means act runs only once, even though later ticks would find
                    // the same box again.
                    if (box != null) { timer.Stop(); act(box); }
                };
                timer.Start();
                return Dialog.ask(owner, "Launcher", "Stop it and close?", "Stop", "Keep");
            }
        }

        [Fact]
        public void AskIsTrueOnAcceptAndFalseWhenClosed() => Ui.Run(() =>
        {
            using (var owner = new Form())
            {
                owner.Show();
                Assert.True(Ask(owner, box => ((Button)box.AcceptButton).PerformClick()));
                Assert.False(Ask(owner, box => box.Close()));
            }
        });

        sealed class Notes : Theme.TextView
        {
            /// <summary>
            /// Replays the order of a real double-click: a single press and release, then a press
            /// with a click count of 2, the double-click event and the release.
            /// </summary>
            public void DoubleClickAt(int x, int y)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 2, x, y, 0));
                OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, x, y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 2, x, y, 0));
            }
        }

        [Fact]
        public void NotesSelectWordOnDoubleClickAndCopyIt() => Ui.Run(() =>
        {
            using (var form = new Form { ClientSize = new Size(400, 200) })
            {
                var notes = new Notes { Dock = DockStyle.Fill, Text = "Fixed the\r\nlauncher_update crash" };
                form.Controls.Add(notes);
                form.Show();
                // Cleared first so leftover clipboard text cannot make the assertion pass.
                Clipboard.Clear();
                // x is the width of "lau", which falls inside the word on the second line; y is
                // one line height plus 2 pixels, just below the first line.
                notes.DoubleClickAt(notes.measure("lau"), notes.lineHeight() + 2);
                notes.Copy();
                Assert.Equal("launcher_update", Clipboard.GetText());
            }
        });
    }
}
