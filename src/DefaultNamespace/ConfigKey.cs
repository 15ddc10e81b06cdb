/*
 * A dialog for choosing the hot key and whether it must be pressed twice. It starts from the
 * parent's curHotKey and hitTwice and shows the key name through KeysConverter, displaying Menu as
 * Alt. Each key released in the text box is recorded in a local copy. Only Save writes the key and
 * the checkbox back to the parent and calls SaveAppConfig; Cancel discards them.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DefaultNamespace
{
  public class ConfigKey: System.Windows.Forms.Form
  {
    private System.Windows.Forms.TextBox txtKey;
    private System.Windows.Forms.RichTextBox richTextBox1;
    private System.Windows.Forms.Button btnSave;
    private System.Windows.Forms.Label lblHotkey;
    private System.Windows.Forms.Label lblHits;
    private System.Windows.Forms.CheckBox chkTwice;
    private System.Windows.Forms.Button btnCancel;
    /// <summary>
    /// A working copy; the parent is changed only in Save_click.
    /// </summary>
    private int curHotKey = -1;
    private Wincito parent = null;
    public ConfigKey(Wincito parent)
    {
      this.parent = parent;
      this.curHotKey = parent.curHotKey;
      InitializeComponent();
      this.txtKey.KeyUp += new
	      System.Windows.Forms.KeyEventHandler(txtKeyPressed);
      this.btnCancel.Click += new EventHandler(Cancel_click);
      this.btnSave.Click += new EventHandler(Save_click);
      KeysConverter conv = new KeysConverter();
      String key = conv.ConvertToString(curHotKey);
      txtKey.Text = key.Equals("Menu") ? "Alt" : key;
      chkTwice.Checked = parent.hitTwice;
      richTextBox1.Text = 
"Changing the hot key:\n" + 
"Select the textbox and hit the new hot key.\n" +
"If 'Press key twice' is enabled, the key has to be presses twice within a " +
"second to activate" + 
"Wincito.\n" + 
"If it is not checked, the key event will be handled only by Wincito (e.g. " +
"F1 will not bring up the Windows help).";
    }

    private void txtKeyPressed(object src, System.Windows.Forms.KeyEventArgs e)
    {
      // Marks the key as consumed here; the text box content is set by code below rather than by
      // typing.
      e.Handled = true;
      if (e.KeyValue == (int)Keys.Menu /* Alt */)
	txtKey.Text = "Alt";
      else
	txtKey.Text = "" + e.KeyData;
      // KeyValue is the key code without modifiers, while the text shows KeyData; releasing F2
      // with Ctrl held shows "F2, Control" but stores only the F2 code.
      curHotKey = e.KeyValue;

      // This is only a warning: the Alt key is still kept and can be saved with the checkbox on.
      if (curHotKey == (int)Keys.Menu /* Alt */ && chkTwice.Checked)
      {
	MessageBox.Show("Pressing Alt twice not supported.\nDeselect 'Pres key twice' or choose different key.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    private void Cancel_click(object src, System.EventArgs e)
    {
      this.Dispose();
    }
    private void Save_click(object src, System.EventArgs e)
    {
      parent.curHotKey = curHotKey;
      parent.hitTwice = chkTwice.Checked;
      parent.SaveAppConfig(false);
      this.Dispose();
    }
    private void InitializeComponent() 
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ConfigKey));
      this.btnCancel = new System.Windows.Forms.Button();
      this.chkTwice = new System.Windows.Forms.CheckBox();
      this.lblHits = new System.Windows.Forms.Label();
      this.lblHotkey = new System.Windows.Forms.Label();
      this.btnSave = new System.Windows.Forms.Button();
      this.richTextBox1 = new System.Windows.Forms.RichTextBox();
      this.txtKey = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // btnCancel
      // 
      this.btnCancel.Location = new System.Drawing.Point(8, 224);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(48, 24);
      this.btnCancel.TabIndex = 6;
      this.btnCancel.Text = "Cancel";
      // 
      // chkTwice
      // 
      this.chkTwice.Location = new System.Drawing.Point(104, 192);
      this.chkTwice.Name = "chkTwice";
      this.chkTwice.Size = new System.Drawing.Size(16, 16);
      this.chkTwice.TabIndex = 7;
      // 
      // lblHits
      // 
      this.lblHits.Location = new System.Drawing.Point(8, 192);
      this.lblHits.Name = "lblHits";
      this.lblHits.Size = new System.Drawing.Size(88, 16);
      this.lblHits.TabIndex = 3;
      this.lblHits.Text = "Press key twice:";
      // 
      // lblHotkey
      // 
      this.lblHotkey.Location = new System.Drawing.Point(8, 160);
      this.lblHotkey.Name = "lblHotkey";
      this.lblHotkey.Size = new System.Drawing.Size(64, 16);
      this.lblHotkey.TabIndex = 2;
      this.lblHotkey.Text = "Hotkey:";
      // 
      // btnSave
      // 
      this.btnSave.Location = new System.Drawing.Point(152, 224);
      this.btnSave.Name = "btnSave";
      this.btnSave.Size = new System.Drawing.Size(48, 24);
      this.btnSave.TabIndex = 5;
      this.btnSave.Text = "Save";
      // 
      // richTextBox1
      // 
      this.richTextBox1.Location = new System.Drawing.Point(8, 8);
      this.richTextBox1.Name = "richTextBox1";
      this.richTextBox1.ReadOnly = true;
      this.richTextBox1.Size = new System.Drawing.Size(192, 128);
      this.richTextBox1.TabIndex = 0;
      this.richTextBox1.Text = "";
      // 
      // txtKey
      // 
      this.txtKey.Location = new System.Drawing.Point(104, 152);
      this.txtKey.Name = "txtKey";
      this.txtKey.Size = new System.Drawing.Size(80, 20);
      this.txtKey.TabIndex = 1;
      this.txtKey.Text = "";
      // 
      // ConfigKey
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(210, 255);
      this.Controls.Add(this.chkTwice);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnSave);
      this.Controls.Add(this.lblHits);
      this.Controls.Add(this.lblHotkey);
      this.Controls.Add(this.txtKey);
      this.Controls.Add(this.richTextBox1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ConfigKey";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Configure Hotkey";
      this.ResumeLayout(false);
    }
  }
}
