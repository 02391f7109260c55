/*
 * Shows a window that loads a list of process names, one per line, from a file chosen in a dialog
 * or from a fixed file next to the executable. Both load paths set the shared reader and call
 * FillList, which fills the processes array and shows the raw text. The kill step passes that
 * array to TaskCleaner.KillProcesses. It then writes the returned statuses to the log box, grouped
 * into killed, surviving and not-found sections. The Kill button starts disabled and is enabled
 * only after a dialog load succeeds, so processes is filled before that button can run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace TaskCleanerNS
{
    public class FormMain : Form
    {
        private const string APP_TITLE = "LorraTra - Task Cleaner";
        private const string FILE_NAME = "ProcessesToKill.txt";
        /// <summary>
        /// Reader set by either load path; FillList reads it to the end and then closes it.
        /// </summary>
        StreamReader _sr;
        /// <summary>
        /// Lines of the last loaded list as split, possibly with trailing carriage returns or empty
        /// entries; TaskCleaner trims each one.
        /// </summary>
        string[] processes;

        private System.ComponentModel.IContainer components;
        private OpenFileDialog ofdMain;
        private Button btnLoad;
        private Button btnKill;
        private RichTextBox rtbLog;
        private Button btnAuto;
        private ToolTip tltAuto;
        private RichTextBox rtbProcessToKil;
        private Label label1;
        private Label label2;

        public FormMain()
        {
            InitializeComponent();
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            tltAuto.SetToolTip(btnAuto, 
                $"A file called {FILE_NAME} must be present in the same directory as this application");
            SetIcon();
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            var result = ofdMain.ShowDialog();
            if (result == DialogResult.OK)
            {
                btnKill.Enabled = true;
                // OpenFile opens the chosen file for reading, and the stream goes to the reader
                // that FillList closes.
                _sr = new StreamReader(ofdMain.OpenFile());
                FillList();
            }
            else
            {
                MessageBox.Show("File not uploaded", APP_TITLE);
                btnKill.Enabled = false;
            }
        }

        private void btnKill_Click(object sender, EventArgs e)
        {
            KillProcesses();
        }

        private void btnAuto_Click(object sender, EventArgs e)
        {
            // BaseDirectory is the application's folder, which is where the tooltip says the file
            // must be.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILE_NAME);
            if (File.Exists(path))
            {
                _sr = new StreamReader(path);
                FillList();
                // Auto loads and kills in one step, so it does not depend on the Kill button's
                // enabled state.
                KillProcesses();
            }
            else
            {
                MessageBox.Show(
        $"Invalid File. Please verifiy the file called {FILE_NAME} is present in the same directory as this application",
                APP_TITLE);
            }
        }

        private void KillProcesses()
        {
            // The report has one entry per line of the list, in file order.
            var report = TaskCleaner.KillProcesses(new List<string>(processes));
            StringBuilder sBuilder = new StringBuilder();
            var survivors = ProcessFilter(report, PStatus.Survivor);
            var missed = ProcessFilter(report, PStatus.Missed);
            var dead = ProcessFilter(report, PStatus.Dead);
            // The filters are lazy queries, so each Count and each AddToReport walks the report
            // again; sections print as killed, then survivors, then missed, and empty ones are
            // skipped.
            if (dead.Count() > 0)
            {
                AddToReport(sBuilder, dead, "Some processes were succesfully killed:\n\n");
            }
            if (survivors.Count() > 0)
            {
                AddToReport(sBuilder, survivors, "Some processes couldn't be killed:\n\n");
            }
            if (missed.Count() > 0)
            {
                AddToReport(sBuilder, missed, "Some processes weren't found:\n\n");
            }
            rtbLog.Text = sBuilder.ToString();
        }

        private IEnumerable<ProcessStatus> ProcessFilter(List<ProcessStatus> list, PStatus pStatus)
        {
            return list.Where(process => process.Status == pStatus);
        }

        private void AddToReport(StringBuilder sb, IEnumerable<ProcessStatus> list, string header)
        {
            sb.Append(header);
            foreach (var item in list)
            {
                sb.Append(item.ProcessName + "\n");
            }
            sb.Append("================================\n\n");
        }

        private void FillList()
        {
            string text = _sr.ReadToEnd();
            _sr.Close();
            rtbProcessToKil.Text = text;
            // Splitting only on '\n' keeps the '\r' of Windows line endings, e.g.
            // "notepad\r\ncalc" gives "notepad\r" and "calc".
            processes = text.Split('\n');
        }

        private void SetIcon()
        {
            Assembly a = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null when no embedded resource has this exact
            // namespace-qualified name.
            Icon = new System.Drawing.Icon(a.GetManifestResourceStream("TaskCleanerNS.Clean.ICO"));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Disposes a reader still held when the form goes away.
            if (_sr != null)
            {
                _sr.Dispose();
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ofdMain = new OpenFileDialog();
            btnLoad = new Button();
            btnKill = new Button();
            rtbLog = new RichTextBox();
            btnAuto = new Button();
            tltAuto = new ToolTip(components);
            rtbProcessToKil = new RichTextBox();
            label1 = new Label();
            label2 = new Label();
            SuspendLayout();
            // 
            // ofdMain
            // 
            ofdMain.FileName = FILE_NAME;
            ofdMain.Filter = "Text Files|*.txt";
            ofdMain.Title = "LorraTra - Task Cleaner - Open Process to Kill File";
            // 
            // btnLoad
            // 
            btnLoad.Location = new System.Drawing.Point(225, 12);
            btnLoad.Name = "btnLoad";
            btnLoad.Size = new System.Drawing.Size(130, 67);
            btnLoad.TabIndex = 0;
            btnLoad.Text = "Load List";
            btnLoad.UseVisualStyleBackColor = true;
            btnLoad.Click += new EventHandler(btnLoad_Click);
            // 
            // btnKill
            // 
            btnKill.Enabled = false;
            btnKill.Location = new System.Drawing.Point(422, 12);
            btnKill.Name = "btnKill";
            btnKill.Size = new System.Drawing.Size(129, 67);
            btnKill.TabIndex = 1;
            btnKill.Text = "Kill Processes";
            btnKill.UseVisualStyleBackColor = true;
            btnKill.Click += new EventHandler(btnKill_Click);
            // 
            // rtbLog
            // 
            rtbLog.Location = new System.Drawing.Point(286, 109);
            rtbLog.Name = "rtbLog";
            rtbLog.Size = new System.Drawing.Size(268, 236);
            rtbLog.TabIndex = 2;
            rtbLog.Text = "";
            // 
            // btnAuto
            // 
            btnAuto.Location = new System.Drawing.Point(21, 12);
            btnAuto.Name = "btnAuto";
            btnAuto.Size = new System.Drawing.Size(132, 67);
            btnAuto.TabIndex = 3;
            btnAuto.Text = "Auto";
            btnAuto.UseVisualStyleBackColor = true;
            btnAuto.Click += new EventHandler(btnAuto_Click);
            // 
            // tltAuto
            // 
            tltAuto.ToolTipTitle = "Auto Proceed";
            // 
            // rtbProcessToKil
            // 
            rtbProcessToKil.Location = new System.Drawing.Point(12, 109);
            rtbProcessToKil.Name = "rtbProcessToKil";
            rtbProcessToKil.Size = new System.Drawing.Size(268, 236);
            rtbProcessToKil.TabIndex = 4;
            rtbProcessToKil.Text = "";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(15, 93);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(84, 13);
            label1.TabIndex = 5;
            label1.Text = "Processes to Kill";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(283, 93);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(25, 13);
            label2.TabIndex = 6;
            label2.Text = "Log";
            // 
            // FormMain
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(563, 362);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(rtbProcessToKil);
            Controls.Add(btnAuto);
            Controls.Add(rtbLog);
            Controls.Add(btnKill);
            Controls.Add(btnLoad);
            Name = "FormMain";
            Text = APP_TITLE;
            Load += new EventHandler(FrmMain_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
