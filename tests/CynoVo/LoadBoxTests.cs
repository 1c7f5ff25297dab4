/*
 * Tests a load-name box placed on a shown form: the constructor finds its inner text box and add
 * button by name and subscribes to its two events, counting them in shared fields. Keystrokes are
 * driven by calling the protected Control handlers through reflection. Message boxes the box
 * raises are answered by Answering, which also returns how many appeared. xUnit builds a new
 * instance for each test, so every test starts with an empty list and zero counters, and Dispose
 * closes the form.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Xunit;

namespace Tests.Cyno
{
    [Collection("WinForms")]
    public class LoadBoxTests : IDisposable
    {
        /// <summary>
        /// The box sits on a form that is shown, because PerformClick only clicks a button that can
        /// be selected, and that needs it visible.
        /// </summary>
        private readonly Form form = new Form();
        private readonly global::CynoVo.LoadBox box = new global::CynoVo.LoadBox { LoadLabelText = "Dead" };
        private readonly RadTextBox text;
        private readonly Button add;
        /// <summary>
        /// adds counts AddItemValueChanged raises and changes counts ItemsValueChanged raises; the
        /// tests assert exact totals.
        /// </summary>
        private int adds, changes;

        public LoadBoxTests()
        {
            form.Controls.Add(box);
            form.Show();
            // Single throws unless exactly one descendant carries the name, so a renamed inner
            // control fails here rather than in a test.
            text = (RadTextBox)box.Controls.Find("RadTextBox1", true).Single();
            add = (Button)box.Controls.Find("AddButton", true).Single();
            // The handler does the adding itself, trimming the text, so adds counts only the adds
            // the box let through.
            box.AddItemValueChanged += (tb, list) => { adds++; list.Items.Add(tb.Text.Trim()); };
            box.ItemsValueChanged += v => changes++;
        }

        public void Dispose() => form.Dispose();

        /// <summary>
        /// Calls a non-public instance method of Control by name, such as OnKeyDown, with the given
        /// args, as if the key had arrived.
        /// </summary>
        internal static void Raise(Control control, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });

        /// <summary>Runs act, answering each modal MessageBox it shows (Mono's is a modal Form); gives how many were shown.</summary>
        private static int Answering(DialogResult answer, Action act)
        {
            int shown = 0;
            using (var timer = new Timer { Interval = 50 })
            {
                // A Forms timer ticks on the UI thread, so it fires while a modal box runs its
                // message loop inside act. Each tick sets the answer on every modal form it finds,
                // which closes that form.
                timer.Tick += (s, e) =>
                {
                    // ToList copies the forms first, because closing a form changes OpenForms
                    // while it is being walked.
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { shown++; f.DialogResult = answer; }
                };
                timer.Start();
                act();
            }
            return shown;
        }

        [Fact]
        public void AddTakesTrimmedNamesByButtonAndEnterAndRefusesBlankAndDuplicate()
        {
            text.Text = "   ";
            Assert.False(add.Enabled);
            // A blank name disables Add, and Enter on it shows no message box: the count is 0.
            Assert.Equal(0, Answering(DialogResult.OK, () => Raise(text, "OnKeyDown", new KeyEventArgs(Keys.Return))));

            text.Text = " DL ";
            add.PerformClick();
            text.Text = "LL";
            Raise(text, "OnKeyDown", new KeyEventArgs(Keys.Return));
            Assert.Equal(new[] { "DL", "LL" }, box.MyLoadRadCheckedDropDownList.Items.Select(i => i.Text));
            Assert.True(box.MyDeleteButton.Enabled);

            // "DL " trims to a name already listed, so one message box is shown, the handler is
            // not raised again and the list keeps two items.
            text.Text = "DL ";
            Assert.Equal(1, Answering(DialogResult.OK, () => add.PerformClick()));
            Assert.Equal(2, adds);
            Assert.Equal(2, box.MyLoadRadCheckedDropDownList.Items.Count);
        }

        [Fact]
        public void DeleteClearsOnlyOnYesAndCheckChangesAreReported()
        {
            text.Text = "DL";
            add.PerformClick();
            ((RadCheckedListDataItem)box.MyLoadRadCheckedDropDownList.Items.First()).Checked = true;
            Assert.Equal(1, changes);

            // Answering No keeps the item but still counts one change, taking the total to 2.
            Assert.Equal(1, Answering(DialogResult.No, () => box.MyDeleteButton.PerformClick()));
            Assert.Equal(1, box.MyLoadRadCheckedDropDownList.Items.Count);
            Assert.Equal(2, changes);

            Assert.Equal(1, Answering(DialogResult.Yes, () => box.MyDeleteButton.PerformClick()));
            Assert.Equal(0, box.MyLoadRadCheckedDropDownList.Items.Count);
            Assert.False(box.MyDeleteButton.Enabled);
            Assert.Equal(3, changes);
        }

        [Fact]
        public void PersianLettersAndSpacesAreBlocked()
        {
            // Each pair is a key and whether the handler must mark it handled: the two Persian
            // letters and the space are blocked, while the Latin letter and the digit pass.
            foreach (var (key, blocked) in new[] { ('ب', true), ('ژ', true), (' ', true), ('a', false), ('1', false) })
            {
                var e = new KeyPressEventArgs(key);
                Raise(text, "OnKeyPress", e);
                Assert.Equal(blocked, e.Handled);
            }
        }
    }
}
