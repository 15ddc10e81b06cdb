/*
 * A dialog for adding and removing shortcut-to-command pairs, which it writes back to the parent's
 * config file. The constructor fills the table from parent.shortcuts, sorted by key and leaving
 * out plugin commands. Add and Remove change only the table and set dirty. When dirty, Save
 * rewrites parent.configFile from the table rows alone, calls ReloadShortcuts, then offers a
 * restart. Cancel just disposes the form.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DefaultNamespace
{
  public class ConfigForm : System.Windows.Forms.Form
  {
    private System.Windows.Forms.Button btnBrowse;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Label lblCommand;
    private System.Windows.Forms.ColumnHeader hdrCommand;
    private System.Windows.Forms.Button btnRemove;
    private System.Windows.Forms.Button btnSave;
    private System.Windows.Forms.ListView tblShortcuts;
    private System.Windows.Forms.Label lblShortcut;
    private System.Windows.Forms.TextBox txtCommand;
    private System.Windows.Forms.GroupBox grpRemove;
    private System.Windows.Forms.ColumnHeader hdrShortcut;
    private System.Windows.Forms.TextBox txtShortcut;
    private System.Windows.Forms.Button btnAdd;
    private System.Windows.Forms.GroupBox grpAdd;
    private System.Windows.Forms.Label lblEquals;
    private System.Windows.Forms.OpenFileDialog openFileDlg = null;
    private Wincito parent;
    /// <summary>
    /// A successful add or remove sets this; while it is false, Save closes without touching the
    /// file.
    /// </summary>
    private bool dirty;
    public ConfigForm(Wincito parent)
    {
      this.parent = parent;
      this.dirty = false;
      this.openFileDlg = new OpenFileDialog();
      InitializeComponent();
      this.btnSave.Click+=new EventHandler(btnSave_Click);
      this.btnCancel.Click+=new EventHandler(btnCancel_Click);
      this.btnBrowse.Click+=new EventHandler(btnBrowse_Click);
      this.btnAdd.Click+=new EventHandler(btnAdd_Click);
      this.btnRemove.Click+=new EventHandler(btnRemove_Click);
      // Copying the keys into an ArrayList lets them be sorted, so the display does not depend on
      // the key order of parent.shortcuts.
      ArrayList sortedKeys = new ArrayList(parent.shortcuts.Keys);
      sortedKeys.Sort();
      foreach (String cmd in sortedKeys)
      {
	// Plugin commands are not shown, so they cannot be removed here, and they are not among the
	// rows Save writes.
	if (parent.isPluginCommand(cmd)) // don't list PlugIn commands.
	  continue;
	ListViewItem item = new System.Windows.Forms.ListViewItem();
	item.Text = cmd;
	item.SubItems.Add(parent.shortcuts[cmd].ToString());
	tblShortcuts.Items.Add(item);
      }
    }
    
    private void btnRemove_Click(object sender, System.EventArgs e)
    {
      if (tblShortcuts.SelectedItems.Count > 0)
      {
	// MultiSelect is off, so SelectedIndices[0] is the only selected row.
	tblShortcuts.Items.RemoveAt(tblShortcuts.SelectedIndices[0]);
	tblShortcuts.Refresh();
	dirty = true;
      }
      else
      {
	MessageBox.Show("Select an item in the table first.");
      }
    }
    
    private void btnSave_Click(object sender, System.EventArgs e)
    {
      bool doQuit = false;
      if (this.dirty)
      {
	// new StreamWriter(path) overwrites the file, so it ends up holding exactly the current table
	// rows.
	TextWriter w = new StreamWriter(parent.configFile);
	// Each row becomes one line "shortcut=command"; for example, shortcut calc with command
	// calc.exe is written as calc=calc.exe.
	for (int n = 0; n < tblShortcuts.Items.Count; ++n)
	  w.WriteLine(tblShortcuts.Items[n].Text + "=" + tblShortcuts.Items[n].SubItems[1].Text);
	w.Close();
	
	// The parent reloads before the restart prompt, so it already holds the new table if the user
	// declines.
	parent.ReloadShortcuts();
	doQuit = showRestartMessage();
      }
      // The dialog is disposed first; the parent is disposed only when showRestartMessage has
      // started a new instance.
      this.Dispose();
      if (doQuit)
	parent.Dispose();
    }
    
    private void btnBrowse_Click(object sender, System.EventArgs e)
    {
      openFileDlg.DefaultExt = "*.exe";
      // CheckFileExists is off, so a typed file name that does not exist is still accepted as the
      // command.
      openFileDlg.CheckFileExists = false;
      openFileDlg.Multiselect = false;
      openFileDlg.Title = "Select program for shortcut " + txtShortcut.Text;
      if (openFileDlg.ShowDialog() != DialogResult.OK)
	return;
      txtCommand.Text = openFileDlg.FileName;
    }

    private void btnCancel_Click(object sender, System.EventArgs e)
    {
      this.Dispose();
    }

    private void btnAdd_Click(object sender, System.EventArgs e)
    {
      // Both fields are trimmed, so input made only of spaces counts as empty.
      String cmd = txtShortcut.Text.Trim();
      if (cmd.Length == 0 || txtCommand.Text.Trim().Length == 0)
      {
	MessageBox.Show("Neither shortcut nor command must be empty.");
	return;
      }
      if (this.alreadyDefined(cmd))
      {
	MessageBox.Show("List already contains command: " + cmd);
	return;
      }
      // Names that the parent classes as plugin commands are refused, so user shortcuts never mix
      // with them.
      if (parent.isPluginCommand(cmd))
      {
	MessageBox.Show("Shortcut must not contain colon character: '" + cmd + "'\nThis is reserved for plugin commands.");
	return;
      }

      ListViewItem item = new System.Windows.Forms.ListViewItem();
      item.Text = cmd;
      item.SubItems.Add(txtCommand.Text.Trim());
      item.Selected = true;
      tblShortcuts.Items.Add(item);
      tblShortcuts.Refresh();
      txtCommand.Text = "";
      txtShortcut.Text = "";
      dirty = true;
    }

    /// <summary>
    /// A linear scan using case-sensitive ordinal equality, so "Calc" and "calc" count as different
    /// shortcuts.
    /// </summary>
    private bool alreadyDefined(String cmd)
    {
      for (int n = 0; n < tblShortcuts.Items.Count; ++n)
      {
	if (tblShortcuts.Items[n].Text == cmd)
	  return true;
      }
      return false;
    }

    private bool showRestartMessage()
    {
      String path = Application.ExecutablePath;
      // Finding a backslash only decides which message is shown; if none is found, the user sees
      // an OK notice and false is returned.
      int index = path.LastIndexOf('\\');
      if (index != -1)
      {
	path = path.Substring(0, index);
	DialogResult ret = MessageBox.Show("It is recommeded to restart Wincito.\n\n"
	    + "Do you want to restart Wincito now?", "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
	if (ret == DialogResult.Yes)
	{
	  // Starts a second copy of the running executable; returning true makes btnSave_Click dispose
	  // the parent.
	  System.Diagnostics.Process.Start(Application.ExecutablePath);
	  return true;
	}
      }
      else
	MessageBox.Show("It is recommeded to restart Wincito\nafter modifying shortcuts.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
      
      return false;
    }
    /// <summary>
    /// Builds the layout; txtCommand is read-only, so the command can only be set through the
    /// Browse dialog.
    /// </summary>
    private void InitializeComponent() 
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ConfigForm));
      this.lblEquals = new System.Windows.Forms.Label();
      this.grpAdd = new System.Windows.Forms.GroupBox();
      this.btnAdd = new System.Windows.Forms.Button();
      this.txtShortcut = new System.Windows.Forms.TextBox();
      this.hdrShortcut = new System.Windows.Forms.ColumnHeader();
      this.grpRemove = new System.Windows.Forms.GroupBox();
      this.txtCommand = new System.Windows.Forms.TextBox();
      this.lblShortcut = new System.Windows.Forms.Label();
      this.tblShortcuts = new System.Windows.Forms.ListView();
      this.btnSave = new System.Windows.Forms.Button();
      this.btnRemove = new System.Windows.Forms.Button();
      this.hdrCommand = new System.Windows.Forms.ColumnHeader();
      this.lblCommand = new System.Windows.Forms.Label();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnBrowse = new System.Windows.Forms.Button();
      this.grpAdd.SuspendLayout();
      this.grpRemove.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblEquals
      // 
      this.lblEquals.Location = new System.Drawing.Point(152, 48);
      this.lblEquals.Name = "lblEquals";
      this.lblEquals.Size = new System.Drawing.Size(16, 16);
      this.lblEquals.TabIndex = 7;
      this.lblEquals.Text = "=";
      // 
      // grpAdd
      // 
      this.grpAdd.Controls.Add(this.btnAdd);
      this.grpAdd.Controls.Add(this.lblCommand);
      this.grpAdd.Controls.Add(this.lblEquals);
      this.grpAdd.Controls.Add(this.lblShortcut);
      this.grpAdd.Controls.Add(this.btnBrowse);
      this.grpAdd.Controls.Add(this.txtCommand);
      this.grpAdd.Controls.Add(this.txtShortcut);
      this.grpAdd.Location = new System.Drawing.Point(8, 8);
      this.grpAdd.Name = "grpAdd";
      this.grpAdd.Size = new System.Drawing.Size(408, 112);
      this.grpAdd.TabIndex = 4;
      this.grpAdd.TabStop = false;
      this.grpAdd.Text = "Add Shortcut";
      // 
      // btnAdd
      // 
      this.btnAdd.Location = new System.Drawing.Point(336, 80);
      this.btnAdd.Name = "btnAdd";
      this.btnAdd.Size = new System.Drawing.Size(56, 24);
      this.btnAdd.TabIndex = 2;
      this.btnAdd.Text = "Add";
      // 
      // txtShortcut
      // 
      this.txtShortcut.Location = new System.Drawing.Point(16, 48);
      this.txtShortcut.Name = "txtShortcut";
      this.txtShortcut.Size = new System.Drawing.Size(128, 20);
      this.txtShortcut.TabIndex = 0;
      this.txtShortcut.Text = "";
      // 
      // hdrShortcut
      // 
      this.hdrShortcut.Text = "Shortcut";
      this.hdrShortcut.Width = 161;
      // 
      // grpRemove
      // 
      this.grpRemove.Controls.Add(this.tblShortcuts);
      this.grpRemove.Controls.Add(this.btnRemove);
      this.grpRemove.Location = new System.Drawing.Point(8, 136);
      this.grpRemove.Name = "grpRemove";
      this.grpRemove.Size = new System.Drawing.Size(408, 208);
      this.grpRemove.TabIndex = 5;
      this.grpRemove.TabStop = false;
      this.grpRemove.Text = "Remove Shortcut";
      // 
      // txtCommand
      // 
      this.txtCommand.Location = new System.Drawing.Point(176, 48);
      this.txtCommand.Name = "txtCommand";
      this.txtCommand.ReadOnly = true;
      this.txtCommand.Size = new System.Drawing.Size(168, 20);
      this.txtCommand.TabIndex = 4;
      this.txtCommand.TabStop = false;
      this.txtCommand.Text = "";
      // 
      // lblShortcut
      // 
      this.lblShortcut.Location = new System.Drawing.Point(16, 32);
      this.lblShortcut.Name = "lblShortcut";
      this.lblShortcut.Size = new System.Drawing.Size(120, 16);
      this.lblShortcut.TabIndex = 6;
      this.lblShortcut.Text = "Shortcut:";
      // 
      // tblShortcuts
      // 
      this.tblShortcuts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
										    this.hdrShortcut,
										    this.hdrCommand});
      this.tblShortcuts.FullRowSelect = true;
      this.tblShortcuts.GridLines = true;
      this.tblShortcuts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.tblShortcuts.Location = new System.Drawing.Point(16, 32);
      this.tblShortcuts.MultiSelect = false;
      this.tblShortcuts.Name = "tblShortcuts";
      this.tblShortcuts.Size = new System.Drawing.Size(376, 136);
      this.tblShortcuts.TabIndex = 1;
      this.tblShortcuts.TabStop = false;
      this.tblShortcuts.View = System.Windows.Forms.View.Details;
      // 
      // btnSave
      // 
      this.btnSave.Location = new System.Drawing.Point(336, 352);
      this.btnSave.Name = "btnSave";
      this.btnSave.Size = new System.Drawing.Size(72, 24);
      this.btnSave.TabIndex = 4;
      this.btnSave.Text = "Save";
      // 
      // btnRemove
      // 
      this.btnRemove.Location = new System.Drawing.Point(288, 176);
      this.btnRemove.Name = "btnRemove";
      this.btnRemove.Size = new System.Drawing.Size(104, 24);
      this.btnRemove.TabIndex = 6;
      this.btnRemove.Text = "Remove selected";
      // 
      // hdrCommand
      // 
      this.hdrCommand.Text = "Command";
      this.hdrCommand.Width = 210;
      // 
      // lblCommand
      // 
      this.lblCommand.Location = new System.Drawing.Point(176, 32);
      this.lblCommand.Name = "lblCommand";
      this.lblCommand.Size = new System.Drawing.Size(120, 16);
      this.lblCommand.TabIndex = 8;
      this.lblCommand.Text = "Command:";
      // 
      // btnCancel
      // 
      this.btnCancel.Location = new System.Drawing.Point(248, 352);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(72, 24);
      this.btnCancel.TabIndex = 5;
      this.btnCancel.Text = "Cancel";
      // 
      // btnBrowse
      // 
      this.btnBrowse.Location = new System.Drawing.Point(360, 47);
      this.btnBrowse.Name = "btnBrowse";
      this.btnBrowse.Size = new System.Drawing.Size(32, 24);
      this.btnBrowse.TabIndex = 1;
      this.btnBrowse.Text = "...";
      // 
      // ConfigForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(426, 383);
      this.Controls.Add(this.grpRemove);
      this.Controls.Add(this.grpAdd);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnSave);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "ConfigForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Add/Remove Shortcuts";
      this.grpAdd.ResumeLayout(false);
      this.grpRemove.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
