/*
 * Drives a shown Form1 through its controls, found by name, using files in a temporary directory
 * that each test instance creates and deletes. Buttons are clicked with PerformClick. Any modal
 * box a click opens is answered from a timer tick, because the click does not return until that
 * box closes. The facts cover pairing a file with its ".code" sibling, coding to a same-length
 * file, decoding with the right or wrong password, and the password checks.
 */
namespace coder.Tests
{
    using global::System;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Reflection;
    using global::System.Windows.Forms;
    using global::Xunit;

    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// A random name keeps each test's files apart from other runs.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        private readonly Form1 form = new Form1();

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
            // The form is shown because PerformClick does nothing on a button that cannot be
            // selected.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            // The delete is recursive, so coded files the form wrote are removed too.
            Directory.Delete(dir, true);
        }

        private string Field(string name)
        {
            // Controls is indexed by each control's Name, so an unknown name gives null and the
            // access throws.
            return form.Controls[name].Text;
        }

        private bool Enabled(string name)
        {
            return form.Controls[name].Enabled;
        }

        private string MakeFile(string name, byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        // Clicks a button; a timer hands the dialog or message box that the click opens to answer, and the box's caption is returned.
        private string Click(string button, Action<Form> answer = null)
        {
            string caption = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToArray snapshots the open forms, since answering may close one and change
                    // the collection.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
                    {
                        // The timer is stopped first so a later tick cannot answer the same box
                        // twice.
                        timer.Stop();
                        caption = box.Text;
                        answer(box);
                    }
                };
                // With no answer, no timer runs, so the click must not open a box and the caption
                // stays null.
                if (answer != null)
                    timer.Start();
                ((Button)form.Controls[button]).PerformClick();
            }
            return caption;
        }

        // The user picks path in the open button's dialog.
        private void Open(string path)
        {
            // The dialog is a private field, reached by reflection so the chosen path can be set
            // on it.
            OpenFileDialog dialog = (OpenFileDialog)typeof(Form1).GetField("openFileDialog1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Click("openButton", box =>
            {
                dialog.FileName = path;
                box.Close();
            });
        }

        private void SetPasswords(string password, string repeatPassword)
        {
            form.Controls["password"].Text = password;
            form.Controls["repeatPassword"].Text = repeatPassword;
        }

        [Fact]
        public void OpenPairsAFileWithItsCodedFileAndReloadFindsANewOne()
        {
            Assert.Equal("Binary coder", form.Text);
            string original = MakeFile("a.txt", new byte[] { 1, 2, 3 });

            Open(original);
            Assert.Equal(original, Field("originalFile"));
            // No .code sibling exists yet, so decoding stays disabled.
            Assert.Equal("", Field("codedFile"));
            Assert.True(Enabled("codeButton"));
            Assert.False(Enabled("decodeButton"));

            string coded = MakeFile("a.txt.code", new byte[] { 4, 5, 6 });
            // Reload finds the coded file that was written after the open.
            Click("reloadButton");
            Assert.Equal(coded, Field("codedFile"));
            Assert.True(Enabled("decodeButton"));

            // Opening the coded file gives back the same pair, with its name minus .code as the
            // original.
            Open(coded);
            Assert.Equal(original, Field("originalFile"));
            Assert.Equal(coded, Field("codedFile"));
        }

        [Fact]
        public void CodeWritesACodedFileOfTheSameLength()
        {
            byte[] bytes = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            string original = MakeFile("b.bin", bytes);
            // A read-only original shows that coding only needs to read it.
            File.SetAttributes(original, FileAttributes.ReadOnly);
            Open(original);
            SetPasswords("secret", "secret");

            Click("codeButton");
            byte[] coded = File.ReadAllBytes(original + ".code");
            Assert.Equal(bytes.Length, coded.Length);
            Assert.NotEqual(bytes, coded);
            Assert.EndsWith("100%", form.Text);
            Assert.Equal(original + ".code", Field("codedFile"));
        }

        [Fact]
        public void DecodeGivesBackTheOriginalOnlyWithTheSamePassword()
        {
            byte[] bytes = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            string original = MakeFile("c.bin", bytes);
            Open(original);
            SetPasswords("secret", "secret");
            Click("codeButton");

            SetPasswords("other", "other");
            Click("decodeButton");
            // A wrong password still rewrites the original, only with other bytes.
            Assert.NotEqual(bytes, File.ReadAllBytes(original));

            SetPasswords("secret", "secret");
            Click("decodeButton");
            Assert.Equal(bytes, File.ReadAllBytes(original));
        }

        [Fact]
        public void PasswordChecksStopTheCoding()
        {
            string original = MakeFile("d.txt", new byte[] { 1, 2, 3 });
            Open(original);

            SetPasswords("secret", "secreT");
            // A repeat that differs only in case counts as a mismatch, so the box is closed and
            // nothing is written.
            Assert.Equal("Invalid password", Click("codeButton", box => box.Close()));
            Assert.False(File.Exists(original + ".code"));

            SetPasswords("", "");
            Assert.Equal("empty password", Click("codeButton", box => box.DialogResult = DialogResult.No));
            Assert.False(File.Exists(original + ".code"));

            // Answering Yes to the empty-password question lets coding go on.
            Click("codeButton", box => box.DialogResult = DialogResult.Yes);
            Assert.True(File.Exists(original + ".code"));
        }
    }
}
