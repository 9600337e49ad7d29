namespace NVRbackup
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label5 = new System.Windows.Forms.Label();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Size = new System.Drawing.Size(90, 20);
            this.label1.Text = "NVR";
            this.textBox2.Location = new System.Drawing.Point(108, 12);
            this.textBox2.Size = new System.Drawing.Size(320, 20);
            this.label3.Location = new System.Drawing.Point(12, 41);
            this.label3.Size = new System.Drawing.Size(90, 20);
            this.label3.Text = "Destinazione";
            this.textBox1.Location = new System.Drawing.Point(108, 38);
            this.textBox1.Size = new System.Drawing.Size(320, 20);
            this.checkedListBox1.CheckOnClick = true;
            this.checkedListBox1.Location = new System.Drawing.Point(12, 64);
            this.checkedListBox1.Size = new System.Drawing.Size(120, 184);
            this.dateTimePicker1.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new System.Drawing.Point(138, 64);
            this.dateTimePicker1.Size = new System.Drawing.Size(170, 20);
            this.dateTimePicker2.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            this.dateTimePicker2.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker2.Location = new System.Drawing.Point(138, 90);
            this.dateTimePicker2.Size = new System.Drawing.Size(170, 20);
            this.button1.Location = new System.Drawing.Point(138, 116);
            this.button1.Size = new System.Drawing.Size(80, 24);
            this.button1.Text = "Start";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button2.Enabled = false;
            this.button2.Location = new System.Drawing.Point(228, 116);
            this.button2.Size = new System.Drawing.Size(80, 24);
            this.button2.Text = "Stop";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.label2.Location = new System.Drawing.Point(348, 116);
            this.label2.Size = new System.Drawing.Size(80, 24);
            this.label2.Text = "Esci";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label2.Click += new System.EventHandler(this.label2_Click);
            this.progressBar1.Location = new System.Drawing.Point(138, 146);
            this.progressBar1.Size = new System.Drawing.Size(290, 20);
            this.label5.Location = new System.Drawing.Point(138, 172);
            this.label5.Size = new System.Drawing.Size(290, 20);
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.Location = new System.Drawing.Point(12, 254);
            this.listBox1.Size = new System.Drawing.Size(416, 134);
            this.ClientSize = new System.Drawing.Size(440, 400);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.label1, this.textBox2, this.label3, this.textBox1, this.checkedListBox1, this.dateTimePicker1,
                this.dateTimePicker2, this.button1, this.button2, this.label2, this.progressBar1, this.label5, this.listBox1});
            this.Text = "NVRbackup";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.CheckedListBox checkedListBox1;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.DateTimePicker dateTimePicker2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListBox listBox1;
    }
}
