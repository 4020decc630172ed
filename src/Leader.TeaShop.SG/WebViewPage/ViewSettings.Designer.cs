using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WebViewPage
{
    partial class ViewSettings
    {
        private void InitializeComponent()
        {
            panel2 = new Panel();
            groupBox1 = new GroupBox();
            button2 = new Button();
            button3 = new Button();
            panel2.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // panel2
            // 
            panel2.Controls.Add(groupBox1);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 0);
            panel2.Name = "panel2";
            panel2.Padding = new Padding(12);
            panel2.Size = new Size(344, 121);
            panel2.TabIndex = 0;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(button2);
            groupBox1.Controls.Add(button3);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Location = new Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(320, 97);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Service";
            // 
            // button2
            // 
            button2.Location = new Point(16, 36);
            button2.Name = "button2";
            button2.Size = new Size(136, 40);
            button2.TabIndex = 0;
            button2.Text = "start";
            button2.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            button3.Location = new Point(168, 36);
            button3.Name = "button3";
            button3.Size = new Size(136, 40);
            button3.TabIndex = 1;
            button3.Text = "stop and exit";
            button3.UseVisualStyleBackColor = true;
            // 
            // ViewSettings
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(344, 121);
            Controls.Add(panel2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ViewSettings";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ViewSettings";
            panel2.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
