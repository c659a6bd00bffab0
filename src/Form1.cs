/*
 * A small Windows Forms tool encrypts or decrypts a whole file with a password by repeated XOR,
 * writing "name" to "name.code" or back again. The open and reload buttons call loadPaths, which
 * fills the two path boxes from the dialog's chosen file and its partner and enables the action
 * buttons that have a path. The code and decode buttons both run code(bool). It checks the
 * passwords, builds a key from the password and lengths, then runs the recursive byte transform in
 * memory. Because XOR undoes itself and the key depends only on the password and the file length,
 * coding and decoding are the same operation.
 */
namespace coder
{
    using global::System;
    using global::System.Collections;
    using global::System.ComponentModel;
    using global::System.Data;
    using global::System.Drawing;
    using global::System.IO;
    using global::System.Text;
    using global::System.Windows.Forms;

    public class Form1 : Form
    {
        private TextBox originalFile;

        private TextBox codedFile;

        private Label label1;

        private Label label2;

        private TextBox repeatPassword;

        private TextBox password;

        private Label label3;

        private Label label4;

        private Button openButton;

        private Button reloadButton;

        private Button decodeButton;

        private Button codeButton;

        private OpenFileDialog openFileDialog1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private bool openedCoded;

        /// <summary>
        /// Number of XOR passes, key.Length - 1, and the divisor for the progress percentage.
        /// </summary>
        private int len;

        /// <summary>
        /// Count of recursive code calls made so far in the current run.
        /// </summary>
        private int progress;

        public Form1()
        {
            // If InitializeComponent throws, the partly built form is disposed before the
            // exception leaves the constructor.
            bool initialized = false;
            try
            {
                this.InitializeComponent();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                    base.Dispose(true);
            }
        }

        private void DisposeComponents()
        {
            if (components != null)
                components.Dispose();
        }

        /// <summary>
        /// Reload, code and decode start disabled; only loadPaths enables them.
        /// </summary>
        private void InitializeComponent()
        {
            originalFile = new TextBox();
            codedFile = new TextBox();
            label1 = new Label();
            label2 = new Label();
            repeatPassword = new TextBox();
            password = new TextBox();
            label3 = new Label();
            label4 = new Label();
            openButton = new Button();
            reloadButton = new Button();
            decodeButton = new Button();
            codeButton = new Button();
            openFileDialog1 = new OpenFileDialog();
            SuspendLayout();

            originalFile.Location = new Point(77, 12);
            originalFile.Name = "originalFile";
            originalFile.ReadOnly = true;
            originalFile.Size = new Size(227, 20);
            originalFile.TabIndex = 0;

            codedFile.Location = new Point(77, 38);
            codedFile.Name = "codedFile";
            codedFile.ReadOnly = true;
            codedFile.Size = new Size(227, 20);
            codedFile.TabIndex = 1;

            label1.AutoSize = true;
            label1.Location = new Point(13, 16);
            label1.Name = "label1";
            label1.Size = new Size(58, 13);
            label1.TabIndex = 2;
            label1.Text = "Original file";

            label2.AutoSize = true;
            label2.Location = new Point(13, 42);
            label2.Name = "label2";
            label2.Size = new Size(54, 13);
            label2.TabIndex = 3;
            label2.Text = "Coded file";

            repeatPassword.Location = new Point(108, 92);
            repeatPassword.Name = "repeatPassword";
            repeatPassword.PasswordChar = '*';
            repeatPassword.Size = new Size(196, 20);
            repeatPassword.TabIndex = 5;

            password.Location = new Point(108, 66);
            password.Name = "password";
            password.PasswordChar = '*';
            password.Size = new Size(196, 20);
            password.TabIndex = 4;

            label3.AutoSize = true;
            label3.Location = new Point(12, 69);
            label3.Name = "label3";
            label3.Size = new Size(53, 13);
            label3.TabIndex = 6;
            label3.Text = "Password";

            label4.AutoSize = true;
            label4.Location = new Point(12, 95);
            label4.Name = "label4";
            label4.Size = new Size(90, 13);
            label4.TabIndex = 7;
            label4.Text = "Repeat password";

            openButton.Location = new Point(311, 10);
            openButton.Name = "openButton";
            openButton.Size = new Size(75, 23);
            openButton.TabIndex = 8;
            openButton.Text = "open";
            openButton.UseVisualStyleBackColor = true;
            openButton.Click += new EventHandler(openButton_Click);

            reloadButton.Enabled = false;
            reloadButton.Location = new Point(311, 36);
            reloadButton.Name = "reloadButton";
            reloadButton.Size = new Size(75, 23);
            reloadButton.TabIndex = 9;
            reloadButton.Text = "reload";
            reloadButton.UseVisualStyleBackColor = true;
            reloadButton.Click += new EventHandler(reloadButton_Click);

            decodeButton.Enabled = false;
            decodeButton.Location = new Point(311, 90);
            decodeButton.Name = "decodeButton";
            decodeButton.Size = new Size(75, 23);
            decodeButton.TabIndex = 11;
            decodeButton.Text = "decode";
            decodeButton.UseVisualStyleBackColor = true;
            decodeButton.Click += new EventHandler(decodeButton_Click);

            codeButton.Enabled = false;
            codeButton.Location = new Point(311, 64);
            codeButton.Name = "codeButton";
            codeButton.Size = new Size(75, 23);
            codeButton.TabIndex = 10;
            codeButton.Text = "code";
            codeButton.UseVisualStyleBackColor = true;
            codeButton.Click += new EventHandler(codeButton_Click);

            openFileDialog1.FileName = "openFileDialog1";

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(392, 124);
            Controls.Add(decodeButton);
            Controls.Add(codeButton);
            Controls.Add(reloadButton);
            Controls.Add(openButton);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(repeatPassword);
            Controls.Add(password);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(codedFile);
            Controls.Add(originalFile);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Load += new EventHandler(Form1_Load);
            ResumeLayout(false);
            PerformLayout();
        }

        private string caption()
        {
            return "Binary coder";
        }

        private void loadPaths()
        {
            if (File.Exists(openFileDialog1.FileName))
            {
                // Takes the last five characters to test for the ".code" extension.
                string ending = openFileDialog1.FileName.Substring(openFileDialog1.FileName.Length - 5, 5);
                string pairedPath;
                if (ending == ".code")
                {
                    codedFile.Text = openFileDialog1.FileName;
                    // The partner of "x.code" is "x"; it is shown only if that file exists.
                    pairedPath = openFileDialog1.FileName.Substring(0, openFileDialog1.FileName.Length - 5);
                    if (File.Exists(pairedPath))
                        originalFile.Text = pairedPath;
                }
                else
                {
                    originalFile.Text = openFileDialog1.FileName;
                    pairedPath = openFileDialog1.FileName + ".code";
                    if (File.Exists(pairedPath))
                        codedFile.Text = pairedPath;
                }
                reloadButton.Enabled = true;
                // Each action is enabled only when its source path box was filled.
                codeButton.Enabled = originalFile.Text != "";
                decodeButton.Enabled = codedFile.Text != "";
            }
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            // Fields are cleared first, so a cancelled dialog leaves FileName empty, File.Exists
            // fails in loadPaths, and every action button stays disabled.
            reloadButton.Enabled = false;
            codeButton.Enabled = false;
            decodeButton.Enabled = false;
            originalFile.Text = "";
            codedFile.Text = "";
            openFileDialog1.FileName = "";
            openFileDialog1.ShowDialog();
            loadPaths();
        }

        private void reloadButton_Click(object sender, EventArgs e)
        {
            loadPaths();
        }

        private void codeButton_Click(object sender, EventArgs e)
        {
            code(coded: false);
        }

        private void decodeButton_Click(object sender, EventArgs e)
        {
            code(coded: true);
        }

        /// <summary>
        /// Works in place and recursively. XORs every byte with the key repeated cyclically, then
        /// derives a key one byte shorter and recurses until the key is one byte long. That last
        /// one-byte key is never applied. Example: a 5-byte key gives passes with keys of length 5,
        /// 4, 3 and 2.
        /// </summary>
        private byte[] code(byte[] file, byte[] password)
        {
            // With len 4 the caption reads 0, 25, 50, 75 and then 100% on the final call, which
            // applies no key.
            int percent = progress * 100 / len;
            progress = progress + 1;
            Text = caption() + ": progress - " + Convert.ToString(percent) + "%";
            if (password.Length == 1)
            {
                return file;
            }
            int i = 0;
            while (i < file.Length)
            {
                file[i] = (byte)(password[i % password.Length] ^ file[i]);
                i = i + 1;
            }
            // Each new byte is the XOR of two neighbours: [k0,k1,k2] becomes [k1^k0, k2^k1].
            byte[] nextPassword = new byte[password.Length - 1];
            int j = 0;
            while (j < nextPassword.Length)
            {
                nextPassword[j] = (byte)(password[j + 1] ^ password[j]);
                j = j + 1;
            }
            return code(file, nextPassword);
        }

        /// <summary>
        /// Returns -1 if the user declines an empty password and -2 on mismatched passwords, both
        /// before any file is touched, and otherwise 0.
        /// </summary>
        private int code(bool coded)
        {
            if (password.Text.Length == 0 && MessageBox.Show("Continue with empty paswword?", "empty password", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
            {
                return -1;
            }
            if (password.Text != repeatPassword.Text)
            {
                MessageBox.Show("Passwords must match", "Invalid password", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return -2;
            }
            codeButton.Enabled = false;
            decodeButton.Enabled = false;
            string sourcePath;
            string targetPath;
            if (coded)
            {
                sourcePath = codedFile.Text;
                // Decoding writes to the coded path minus its last five characters.
                targetPath = sourcePath.Substring(0, sourcePath.Length - 5);
            }
            else
            {
                sourcePath = originalFile.Text;
                targetPath = sourcePath + ".code";
            }
            FileStream source = null;
            FileStream target = null;
            try
            {
                source = File.Open(sourcePath, FileMode.Open, FileAccess.Read);
                target = File.Open(targetPath, FileMode.Create);
                byte[] bytes = new byte[(int)source.Length];
                string passwordLength = Convert.ToString(password.Text.Length);
                string fileLength = Convert.ToString(source.Length);
                // Key is the password's low byte per character, then its length in decimal, then
                // the file length in decimal. Example: password "ab" and a 10-byte file give
                // 'a','b','2','1','0'.
                byte[] key = new byte[password.Text.Length + passwordLength.Length + fileLength.Length];
                int i = 0;
                while (i < key.Length)
                {
                    if (i < password.Text.Length)
                    {
                        key[i] = (byte)password.Text[i];
                    }
                    else if (i < password.Text.Length + passwordLength.Length)
                    {
                        key[i] = (byte)passwordLength[i - password.Text.Length];
                    }
                    else
                    {
                        key[i] = (byte)fileLength[i - password.Text.Length - passwordLength.Length];
                    }
                    i = i + 1;
                }
                source.Read(bytes, 0, bytes.Length);
                progress = 0;
                // The key is always at least two bytes, since both length strings have at least
                // one digit, so len is at least 1.
                len = key.Length - 1;
                // The result is left in bytes, not taken from the return value.
                code(bytes, key);
                target.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                if (source != null)
                    source.Close();
                if (target != null)
                    target.Close();
                // Reloading re-enables the buttons and picks up a newly written partner file, so
                // after coding, decode becomes available.
                loadPaths();
            }
            return 0;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            Text = caption();
        }

        /// <summary>
        /// Components are released first, then the base form, even if that release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                    return;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            base.Dispose(disposing);
        }
    }
}
