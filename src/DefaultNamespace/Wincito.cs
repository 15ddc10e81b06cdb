using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using ShellLib;
using System.IO;
using System.Text;
using System.Runtime.InteropServices; 

namespace DefaultNamespace
{
	public class Wincito : System.Windows.Forms.Form
	{
		System.Timers.Timer timer1;
		ShellAutoComplete ac;

		//hashtable holds current key-command mappings
		public Hashtable shortcuts = new Hashtable();
		//instace of low level keyboard hook
		private KeyboardHook KH=new KeyboardHook();
		//textbox where we type the commands		
		private TextBox txtCommand;				
		private NotifyIcon notifyIcon1;			//sys tray icon
		private MenuItem itmWindowFrame;		
		private MenuItem itmFullPath;
		private MenuItem itmLoadOnStartup;


		public string configFile = Application.StartupPath + @"\shortcuts.cito";
		public string appConfigFile = Application.StartupPath + @"\config.cfg";
		public string pluginsDirName = Application.StartupPath + @"\plugins";
		private bool showFullPath = true;
		private bool showWindowFrame = false;
		private bool loadOnStartup = false;
		private bool minimizeOnStart;
		private Random rand;

		//we either accept commands or a command is executed
		private Boolean inCommandMode = true;
		//amount of times we have pressed the trigger key
		private int hotKeyCount=0;
		public int curHotKey = -1; //the current key you throw to trigger Wincito, use key hookcode        
		public bool hitTwice = true; //press the hot key twice to trigger 		
		//a random quote from the quote file is displayed with the command wincito
		private String[] quotes = new String[0];

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Loading Wincito, set up parameters, initialize components and settings.
		/// </summary>
		/// 
		public Wincito(bool minimize)
		{
			minimizeOnStart = minimize;
			//load the shortcuts
			LoadSettings();
			shortcuts = LoadPlugins();
			Hashtable tmpShortcuts = LoadConfig(configFile);			
						
			// Config entries overwrite plugin entries with the same key; Remove before Add is
			// needed because Hashtable.Add throws on a duplicate key.
			IDictionaryEnumerator en=tmpShortcuts.GetEnumerator();		
			while(en.MoveNext()) {
				shortcuts.Remove(en.Key);
				shortcuts.Add(en.Key, en.Value);
			}
										
			InitComp();
		}
	
		private MenuItem createShortcutsMenu() {
			MenuItem allshortcuts = new MenuItem("All Shortcuts");
			IDictionaryEnumerator enu=shortcuts.GetEnumerator();
			TreeNode root = new TreeNode("<root>","");

			while(enu.MoveNext()) {
				string cmd = enu.Key.ToString();
				string cmdval = enu.Value.ToString();
				Queue splittedShortcut = splitShortcut(cmd, new char[]{' '});
				addElementsToNode(root, splittedShortcut, cmdval);
			}
			root.sort();
			addSubMenus(allshortcuts, root);
			return allshortcuts;
		}

		private void addSubMenus(MenuItem menu, TreeNode parent) {
			ArrayList kids = parent.getKids();
			foreach (TreeNode kid in kids) {
				CommandMenuItem newMenu = new CommandMenuItem(kid.getName(), kid.getFullname());
				newMenu.Click += new EventHandler(commandMenu_action);
				addSubMenus(newMenu, kid);				
				menu.MenuItems.Add(newMenu);
			}
		}

		private void commandMenu_action(Object src, EventArgs e) {
			if(src is CommandMenuItem) {
				exec(((CommandMenuItem) src).getCommand(),null);
			}
		}

		private void addElementsToNode(TreeNode parent, Queue elements, string command) {
			while(elements.Count>0) {
				string elem = (string) elements.Dequeue();
				parent = parent.getOrAddChildNodeForName(elem, command);
			}
		}

		private Queue splitShortcut(string sc, char[] splitChar) {
			string[] split = sc.Split(splitChar);
			Queue que = new Queue();
			foreach(string s in split) {
				if(s.Length>0) {
					que.Enqueue(s);
				}
			}
			return que;
		}

		private Hashtable LoadPlugins() {
			Hashtable pluginShortcuts = new Hashtable();
			if(System.IO.Directory.Exists(pluginsDirName)) {
				string[] files = System.IO.Directory.GetFiles(pluginsDirName);
				foreach(string file in files) {
					string plugin = file;
					int pos = file.LastIndexOf('.');
					if(pos>0) {
						// Only an extension is dropped; pos>0 keeps a name that starts with a dot.
						// Example: "plugins\calc.bat" becomes "calc", and the key stored is
						// "calc:".
						plugin = file.Substring(0, pos);
					}
					pos = plugin.LastIndexOfAny(new char[]{'\\', '/'});
					if(pos!=-1) {
						plugin = plugin.Substring(pos+1);
					}
					// Turning " - " into "-" keeps plugin keys free of the " - " separator that
					// isPluginCommand and extractCommand use to split a shortcut from its
					// displayed value.
					plugin = plugin.Replace(" - ", "-");
					// Names that differ only by " - " versus "-" collapse to the same key here, so
					// only the first file found keeps the shortcut and the later ones are reported
					// and skipped.
					if(!pluginShortcuts.ContainsKey(plugin+":")) {
						pluginShortcuts.Add(plugin+":", file);
					} else {
						MessageBox.Show("Plugins must not contain ' - ' in their name.\nSkipping plugin: "+
							file + "\nCheck the 'plugins' directory and rename the file.", "Warning",
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
			return pluginShortcuts;
		}

		private void LoadSettings() {
			Hashtable appSettings = new Hashtable();
			
			//load the config file, or create defaults
			if (System.IO.File.Exists(appConfigFile)) {
				appSettings = LoadConfig(appConfigFile);	
			}
			if (!appSettings.ContainsKey("showFullPath")) {
				appSettings.Add("showFullPath", "false");
			}
			if (!appSettings.ContainsKey("showWindowFrame")) {
				appSettings.Add("showWindowFrame", "false");
			}
			if (!appSettings.ContainsKey("loadOnStartup")) {
				appSettings.Add("loadOnStartup", "false");
			}
			if (!appSettings.ContainsKey("hotKey")) {
				appSettings.Add("hotKey", "20");
			}
			if (!appSettings.ContainsKey("hitTwice")) {
				appSettings.Add("hitTwice", "true");
			}
			if (appSettings["showFullPath"].Equals("true")) {
				showFullPath = true;
			} else {
				showFullPath = false;
			}
			if (appSettings["showWindowFrame"].Equals("true")) {
				showWindowFrame = true;
			} else {
				showWindowFrame = false;
			}
			if (appSettings["loadOnStartup"].Equals("true")) {
				loadOnStartup = true;
			} else {
				loadOnStartup = false;
			}
			if (appSettings["hitTwice"].Equals("true")) {
				hitTwice = true;
			} else {
				hitTwice = false;
			}
			// Only a FormatException resets the hot key to 20 and rewrites the file; a value too
			// large for Int32 throws OverflowException instead.
			try {
				curHotKey = Convert.ToInt32(appSettings["hotKey"]);
			} catch (FormatException) {
				curHotKey = (int)Keys.CapsLock;
				MessageBox.Show("The hot key is not set to a valid value." +
						"\nIt has been reset to the Caps Lock-key." +
						"\nTo change it, use the Configure > Hotkey menu." +
						"\n(right-click on the icon in the task bar.)", "Warning",
					    MessageBoxButtons.OK, MessageBoxIcon.Warning);
				SaveAppConfig();
			}
			// On first run the file is created from the defaults so this message appears only
			// once.
			if (!System.IO.File.Exists(appConfigFile)) {
				MessageBox.Show("The current hot key is: Caps Lock, twice." +
						"\nTo change any of the settings," +
						"\nuse the context menu of the icon in the task bar.", 
					"Info", 
					MessageBoxButtons.OK, MessageBoxIcon.Information);
				SaveAppConfig();
			}
			
		}

		public void SaveAppConfig(bool restart) {
			if (restart) {
				MessageBox.Show("Please restart the application for the settings to take effect.",
					"Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			SaveAppConfig();
		}

		private void SaveAppConfig() {
			TextWriter tw = new StreamWriter(appConfigFile);
			tw.WriteLine("showFullPath=" + (showFullPath?"true":"false"));
			tw.WriteLine("showWindowFrame=" + (showWindowFrame?"true":"false"));
			tw.WriteLine("loadOnStartup=" + (loadOnStartup?"true":"false"));
			tw.WriteLine("hitTwice=" + (hitTwice?"true":"false"));
			tw.WriteLine("hotKey=" + curHotKey);
			tw.Close();
		}

		private ContextMenu createContextMenu() {
			ContextMenu cm = new ContextMenu();
			MenuItem configure = new MenuItem("Configure");
			configure.MenuItems.Add(0,
				new MenuItem("Shortcuts...", new System.EventHandler(Configure_Click)));
			configure.MenuItems.Add(1,
				new MenuItem("Hotkey...", new EventHandler(Hotkey_Click)));
			configure.MenuItems.Add(2,
				new MenuItem("-"));
			itmFullPath = new MenuItem("Show full path", new EventHandler(ShowFullPath_Click));
			itmFullPath.Checked = showFullPath;
			configure.MenuItems.Add(3, itmFullPath);
			itmWindowFrame = new MenuItem("Show window frame", 
				new EventHandler(ShowWindowFrame_Click));
			itmWindowFrame.Checked = showWindowFrame;
			configure.MenuItems.Add(4, itmWindowFrame);
			itmLoadOnStartup = new MenuItem("Load on Startup", new EventHandler(LoadOnStartup_Click));
			itmLoadOnStartup.Checked = loadOnStartup;
			configure.MenuItems.Add(5, itmLoadOnStartup);
			
			MenuItem allshortcuts = createShortcutsMenu();
			cm.MenuItems.Add(0, allshortcuts);
			cm.MenuItems.Add(1, 
				new MenuItem("-"));
			cm.MenuItems.Add(2,
				configure);

			cm.MenuItems.Add(3, 
				new MenuItem("-"));
			cm.MenuItems.Add(4, 
				new MenuItem("Help", new System.EventHandler(Help_Click)));
			cm.MenuItems.Add(5,
				new MenuItem("About", new System.EventHandler(About_Click)));
			cm.MenuItems.Add(6, 
				new MenuItem("-"));
			cm.MenuItems.Add(7,
				new MenuItem("Exit", new System.EventHandler(Exit_Click)));
			return cm;
		}		

		private void InitAutoComplete() {
			//attach editbox with command history list
			ac.EditHandle = txtCommand.Handle;
			//set options
			ac.ACOptions = ShellAutoComplete.AutoCompleteOptions.None;
			ac.ACOptions |= ShellAutoComplete.AutoCompleteOptions.AutoSuggest;
			//autoappend
			ac.ACOptions |= ShellAutoComplete.AutoCompleteOptions.AutoAppend;
			//dropdownlist support
			ac.ACOptions |= ShellAutoComplete.AutoCompleteOptions.UpDownKeyDropsList;
			//tab support
			ac.ACOptions |= ShellAutoComplete.AutoCompleteOptions.UseTab;
			
			//attach list
			SourceCustomList customlist = new SourceCustomList();
			// The array is sized to the current shortcut count, so this must be rerun whenever
			// shortcuts is replaced, as ReloadShortcuts and ShowFullPath_Click do.
			string[] shortcutlist = new string[shortcuts.Count];
			int i=0;
			foreach (DictionaryEntry de in shortcuts) {
				if (isPluginCommand(de.Key.ToString())) {
					// Plugin entries get a trailing space so the user can type the argument
					// straight after completion; other entries show the value so the list looks
					// like "name - value", which extractCommand strips again.
					shortcutlist[i] = de.Key.ToString() + " ";
				} else {
					shortcutlist[i] = de.Key.ToString() + " - " + 
						getCommandValue(de.Value.ToString());
				}
				i++;
			}
			customlist.StringList = shortcutlist;
			ac.ListSource = customlist;   
	
			//turn on autocomplete
			ac.SetAutoComplete(true);
		}

		private string getCommandValue(string val) {
			// With full path off only the part after the last backslash is shown. Example:
			// "C:\Tools\ed.exe" shows as "ed.exe".
			if (!showFullPath) {
				int ipos = val.LastIndexOf("\\");
				if (ipos > -1) {
					if (ipos < val.Length) {
						val = val.Substring(ipos + 1);
					}
				}
			}
			return val;
		}

		//load the shortcuts from the config file
		private Hashtable LoadConfig(String fileName)
		{
			Hashtable tmpShortcuts = new Hashtable();
			try
			{
				StreamReader sr=File.OpenText(fileName);
				String line=null;
				char[] split={'='};
				String[] sline;
				while((line=sr.ReadLine()) != null)
				{
					if(line.IndexOf('=') != -1)
					{
						// Splitting into at most 2 parts keeps any further '=' inside the value,
						// so "x=a=b" maps "x" to "a=b". Lines without '=' are ignored.
						sline=line.Split(split, 2);

						//stop user from changing the config cmd
						//mapping
						if(tmpShortcuts.ContainsKey(sline[0]) == false && !isPluginCommand(sline[0]))
						{
							tmpShortcuts.Add(sline[0],sline[1]);
						}
						else 
						{
							MessageBox.Show("Configfile " + fileName + "\ncontains duplicate/wrong entry: " + sline[0], "Error",
								MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
				}
				sr.Close();
			}
			catch (FileNotFoundException)
			{
				MessageBox.Show("No shortcuts have been defined." +
						"\nRight click on the icon in the task bar" +
						"\nand select Configure > Shortcuts or type config",
					"Information",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			return tmpShortcuts;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(notifyIcon1 != null)
					notifyIcon1.Dispose();
				KH.Dispose();

				if(components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public static string FromASCIIByteArray(byte[] characters)
		{
			return new ASCIIEncoding().GetString(characters);
		}

		private void InitComp()
		{	
			ac = new ShellAutoComplete();
			System.Resources.ResourceManager rm = new 
				System.Resources.ResourceManager(typeof(Wincito));

			string tmpquotes = FromASCIIByteArray((byte[]) rm.GetObject("quotes"));
			char[] split = {'\n'};
			quotes = tmpquotes.Split(split);
			
			rand = new Random();

			this.txtCommand = new System.Windows.Forms.TextBox();
			this.timer1 = new System.Timers.Timer();
			this.timer1.BeginInit();
			this.SuspendLayout();

			this.txtCommand.Location = new System.Drawing.Point(0,0);
			this.txtCommand.Name = "textBox1";
			this.txtCommand.Size = new System.Drawing.Size(350,20);
			this.txtCommand.TabIndex = 0;     
			this.txtCommand.Text = "";
			this.txtCommand.KeyDown+=new KeyEventHandler(txtKeyPressed);

			this.timer1.Interval = 1000;
			// System.Timers.Timer fires on a pool thread; the synchronizing object marshals
			// Elapsed onto the form's thread so hotKeyCount is changed on the UI thread.
			this.timer1.SynchronizingObject = this;
			this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
			
			notifyIcon1 = new System.Windows.Forms.NotifyIcon();
			notifyIcon1.Icon = (System.Drawing.Icon) rm.GetObject("$this.Icon");
			notifyIcon1.Text = "Wincito serving " + shortcuts.Count + " shortcuts.";
			notifyIcon1.ContextMenu = createContextMenu();
			
			notifyIcon1.Visible = true;
			
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(350,20);
			this.Controls.Add(txtCommand);

			this.Icon = (System.Drawing.Icon) rm.GetObject("$this.Icon"); 
			this.MaximizeBox = false;
			this.Name = "Wincito";
			this.ShowInTaskbar = true;
			this.StartPosition = FormStartPosition.CenterScreen;
			if (showWindowFrame) {
				this.FormBorderStyle = FormBorderStyle.Sizable;
			} else {
				this.FormBorderStyle = FormBorderStyle.None;
			}
			this.Text = "Wincito";

			InitAutoComplete();
			this.Resize+=new EventHandler(OnResize);
			this.TopMost = true;		
			this.Load+=new EventHandler(this.frmWinCuts_Load);
			this.timer1.EndInit();
			this.ResumeLayout(false);
			// Hiding and leaving command mode here means the first hot key presses open the box
			// instead of being ignored.
			if (minimizeOnStart) {
				hotKeyCount = 0;
				this.inCommandMode = false;
				this.Hide();
			}
		}

		private void OnResize(object sender, EventArgs ee) {
			txtCommand.Width = this.Width;
			if (showWindowFrame)
				this.Height = 48;
			else
				this.Height=20;
		}
				
		[STAThread]
		static void Main(String[] args) 
		{
			bool minimized=false;
			if(args.Length == 1 && args[0].Equals("-minimized")) {
				minimized = true;
			}
			Application.Run(new Wincito(minimized));
		}
		
		#region Events
		public void frmWinCuts_Load(Object sender, EventArgs e)
		{
			KH.KeyDown +=new KeyEventHandler(KH_KeyDown);
			KH.KeyUp  +=new KeyEventHandler(KH_KeyUp);

			this.Hide();
		}
		#endregion

		#region Context menu action delegates
		//Context Menu delegates
		protected void Exit_Click(object sender, EventArgs e)
		{			
			this.Close();
		}
		protected void Hotkey_Click(object sender, EventArgs e) {
			ConfigKey ck = new ConfigKey(this);
			ck.Show();
		}
		protected void LoadOnStartup_Click(object sender, EventArgs e) {
			try {
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;
				// The value is written under the current user's Run key so the program starts at
				// login; unchecking deletes the same value.
				rk = rk.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
				if (itmLoadOnStartup.Checked) {
					itmLoadOnStartup.Checked = false;
					loadOnStartup = false;
					rk.DeleteValue("Wincito");
				} else {
					itmLoadOnStartup.Checked = true;
					loadOnStartup = true;
					// The path is quoted so a path with spaces is kept whole.
					rk.SetValue("Wincito", "\"" + 
						(Environment.GetCommandLineArgs())[0] + "\"");
				}
				rk.Close();
				SaveAppConfig();
			} catch (Exception ke) {
				MessageBox.Show("Error while setting Startup option.\nMessage: " + ke.Message, 
					"Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		protected void ShowFullPath_Click(object sender, EventArgs e)
		{
			if (itmFullPath.Checked) {
				itmFullPath.Checked = false;
				showFullPath = false;
			} else {
				itmFullPath.Checked = true;
				showFullPath = true;
			}
			this.InitAutoComplete();
			this.SaveAppConfig();
		}
		protected void ShowWindowFrame_Click(object sender, EventArgs e)
		{
			if (itmWindowFrame.Checked) {
				itmWindowFrame.Checked = false;
				showWindowFrame = false;
				this.FormBorderStyle = FormBorderStyle.None;
			} else {
				itmWindowFrame.Checked = true;
				showWindowFrame = true;
				this.FormBorderStyle = FormBorderStyle.Sizable;
			}
			this.SaveAppConfig();
		}
		protected void Configure_Click(object sender, EventArgs e)
		{
			this.inCommandMode = false;
			this.Hide();
			ConfigForm cf=new ConfigForm(this);
			cf.Visible=true;
		}
		protected void About_Click(object sender, EventArgs e)
		{
			MessageBox.Show("Wincito release 0.96sundog 08/2006\n\n" +
				"Licensed under GNU Public License\n\n" +
				"Visit: http://www.launcher.example", 
				"About",
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		protected void Help_Click(object sender, EventArgs e)
		{
			MessageBox.Show("Thanks for using the help facility." +
						"\nFor instructions how to use this program," +
						"\nhints, and suggestions travel back to start:" +
						"\n\nhttp://www.launcher.example" +
						"\n\n                        24",
					"Help",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		#endregion
		
		/// <summary>
		/// Reloads the shortcuts from the files 
		/// </summary>
		public void ReloadShortcuts()
		{
			shortcuts = LoadPlugins();
			Hashtable tmpShortcuts=LoadConfig(configFile);

			IDictionaryEnumerator en=tmpShortcuts.GetEnumerator();		
			while(en.MoveNext()) {
				shortcuts.Remove(en.Key);
				shortcuts.Add(en.Key, en.Value);
			}
			
			InitAutoComplete();
			// Index 0 is the "All Shortcuts" item that createContextMenu inserts first; this
			// replacement depends on that position.
			notifyIcon1.ContextMenu.MenuItems.RemoveAt(0);
			notifyIcon1.ContextMenu.MenuItems.Add(0, createShortcutsMenu());
		}

		#region AutoComplete & Command Events
		//txtbox keydown event
		private void txtKeyPressed(Object src, KeyEventArgs e)
		{
			//user pressed ESC -hide program
			if(e.KeyCode == Keys.Escape)
			{
				e.Handled=true;
				Hide(); //hide ourself
				hotKeyCount=0;
				inCommandMode = false;

				return;
			}

			//
			//else user pressed return checcommands
			if(e.KeyCode == Keys.Return)
			{
				//we don't want to pass it to the system
				e.Handled=true;
				
				string command = txtCommand.Text.Trim();
				string exStr = extractCommand(command);
					
				//see if user pressed a user defined command
				if(shortcuts.ContainsKey(exStr)) {
					inCommandMode = false;
					Hide(); //hide ourself
					
					if (isPluginCommand(exStr)) {
						// The text after the first colon, trimmed, becomes the plugin's argument
						// string; an empty argument is still non-null, so exec runs it as a plugin
						// and captures its output.
						string pluginResult = exec(shortcuts[exStr].ToString(), 
							command.Substring(command.IndexOf(':')+1).Trim());
						if (pluginResult.Trim().Length > 0) {
							inCommandMode = true;
							// Line breaks are replaced with spaces because the command box is a
							// single-line TextBox.
							txtCommand.Text= pluginResult.Replace('\n',' ').Replace('\r',' ');
							this.Show();
						}
						
					} else {
						exec(shortcuts[exStr].ToString(), null);
					}
				} else {
					//see if the command is a special commands
					if (isSpecialCommand(exStr)) {
						if (exStr.Equals("exit")) {
							// "exit" disposes the form directly; "wincito" shows a random line
							// from the quotes resource.
							Dispose();
						} else if (exStr.Equals("config")) {
							this.Configure_Click(null, null);
						} else if (exStr.Equals("wincito")) {
							//usefull info!
							if (quotes.Length > 0) {
								txtCommand.Text = quotes[rand.Next(quotes.Length)].Trim();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks if the command is a plugin command
		/// </summary>
		/// <param name="cmd">The command to check</param>
		/// <returns>True if the command is a plugin command</returns>
		public bool isPluginCommand(string cmd) {
			int colon = cmd.IndexOf(':');
			int split = cmd.IndexOf(" - ");
			// A colon counts only when it comes before any " - ", so "notes - C:\a.txt" is a
			// normal shortcut while "calc: 1+2" is a plugin command.
			return (colon != -1) && ((split == -1) || (colon < split));
		}

		/// <summary>
		/// Removes any additional information (like parameters) from a command
		/// </summary>
		/// <param name="cmd">The command to extract from</param>
		/// <returns>Only the command</returns>
		private string extractCommand(string cmd) {
			// For plugins everything after the first colon is the argument and is dropped; for
			// normal shortcuts the autocomplete text "name - value" is cut at the first " - ".
			// Example: "calc: 2*3" gives "calc:", "ed - notepad.exe" gives "ed".
			if (isPluginCommand(cmd)) {
				int colon = cmd.IndexOf(":");
				if (colon != -1) { 
					cmd = cmd.Substring(0, colon+1);
				}
			} else {
				int split = cmd.IndexOf(" - ");
				if (split != -1) {
					cmd = cmd.Substring(0, split);
				}
			}
			return cmd.Trim();
		}

		/// <summary>
		/// Executes a command
		/// </summary>
		/// <param name="cmd">The command to execute</param>
		/// <param name="file">A parameter for a plugin-command</param>
		/// <returns>Result in case of plugin, or emptystring in case of a normal command</returns>
		private string exec(string cmd, string file) {
			string result = "";
			try {
				// A non-null argument selects plugin mode: the output is redirected and read to
				// the end, which blocks the UI thread until the plugin closes its output. Normal
				// commands go through the shell and return "".
				if(file!=null) {
					System.Diagnostics.Process plugin = new System.Diagnostics.Process();
					plugin.StartInfo.UseShellExecute = false;
					plugin.StartInfo.RedirectStandardOutput = true;
					plugin.StartInfo.CreateNoWindow = true;
					plugin.StartInfo.FileName = cmd;
					plugin.StartInfo.Arguments = file;
					plugin.StartInfo.WorkingDirectory = pluginsDirName;
					plugin.Start();
					result = plugin.StandardOutput.ReadToEnd();
					plugin.Dispose();
				} else {
					System.Diagnostics.Process.Start(cmd);
				}
			} catch (System.ComponentModel.Win32Exception w32e) {
				MessageBox.Show("Error when executing command: " + cmd + "\nMessage: " + w32e.Message, "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return result;
		}

		/// <summary>
		/// Checks if a command is a special command
		/// </summary>
		/// <param name="cmd">The command to check</param>
		/// <returns>TRUE if it is a special command</returns>
		private bool isSpecialCommand(string cmd) {
			return cmd.Equals("config") ||
				cmd.Equals("exit") ||
				cmd.Equals("wincito");
		}

		#endregion

		#region Keyboard Hook Events

		private void KH_KeyDown(Object sender, KeyEventArgs e) {
			// Stopping the timer on every key keeps hotKeyCount alive while keys keep coming;
			// KeyUp restarts it, so presses more than 1000 ms apart reset the count.
			timer1.Enabled=false;
            
			//if we are not currently in command mode,
			//we are still looking for escape keydown
			//potential event
			if(inCommandMode == false && keyMatches(e.KeyValue))
			{
				//keep track of the number of times
				//we have escaped
				hotKeyCount++;

				//do not throw an exception
				//we should wait for keyup until
				//we decide to throw the capslock exception
				if (!this.hitTwice) {
					// In single-press mode the hot key is swallowed so it does not reach other
					// programs; in double-press mode it passes through.
					e.Handled=true;
				}
			}
		
		}

		private void KH_KeyUp(Object sender, KeyEventArgs e)
		{
            // After a Tab completion the caret is moved to the end so further typing appends
            // instead of replacing the appended suggestion.
            if(inCommandMode && e.KeyCode == Keys.Tab)
            {
                txtCommand.Select(txtCommand.Text.Length,0);
            }
            // In double-press mode the window opens on the key-up after the second counted
            // key-down; in single-press mode it opens on the hot key's own key-up.
            if ((!hitTwice && keyMatches(e.KeyValue))
				|| hotKeyCount > 1 ) {
				if(inCommandMode == false) {
					inCommandMode = true;

					if (!this.hitTwice) {
						//throw away the capslock-up event
						//so a quick press of caslock will
						//not throw a capslock event
						e.Handled=true;
					}
	
					//clear out the current text if there is any
					txtCommand.Text="";
					hotKeyCount=0;
					Show();
				}
			}
			timer1.Enabled=true;
		}

		/// <summary>
		/// The hook reports left/right variants of modifier keys, so the settings ShiftKey, ControlKey
		/// and Menu also match both of their variants, for example LShiftKey and RShiftKey for ShiftKey.
		/// </summary>
		private bool keyMatches(int keyValue) {
			//test for the supported modifier key codes
			//by testing for alt use the unknown key code value
			//as defined by the external keyboard hook (see
			//vkCode in the keyboardhook and keyValue passed
			//around during the next key events.
			if (curHotKey == (int)Keys.Menu) { //ALT
				if (keyValue == (int)Keys.LMenu || keyValue == (int)Keys.RMenu) {
					return true;
				}
			}
			if (curHotKey == (int)Keys.ControlKey) { //CTRL
				if (keyValue == (int)Keys.LControlKey || keyValue == (int)Keys.RControlKey) {
					return true;
				}
			}
			if (curHotKey == (int)Keys.ShiftKey) { //SHIFT
				if (keyValue == (int)Keys.LShiftKey || keyValue == (int)Keys.RShiftKey) {
					return true;
				}
			}
			if (keyValue == curHotKey) {
				return true;
			}
			return false;
		}

		//reset it
		private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			hotKeyCount=0;	
		}
		#endregion
	}

	//low level hook to capture keystrokes globally
	//old style; wicked
	public class KeyboardHook : IDisposable 
	{
		private const int WH_KEYBOARD = 2;
		private const int WH_KEYBOARD_LL = 13;
		private const int HC_ACTION = 0;
		private const int wpKeyDown = 0x0100;
		private const int wpKeyUp = 0x0101;
		private const int wpSysKeyDown = 0x0104;
		private const int wpSysKeyUp = 0x0105;


		struct keybHookStruct
		{
			public int vkCode; 
			public int scanCode;
			public int flags;
			public int time;
			public int dwExtraInfo;
		}

		[DllImport("user32",EntryPoint="SetWindowsHookExA",SetLastError=true)]
		private static extern int SetWindowsHookEx (int idHook, KeyBoardCatcherDelegate lpfn,
			int hmod, int dwThreadId);
		
		[DllImport("user32")]
		private static extern short GetKeyState (int Virtual);
		 
		[DllImport("user32",EntryPoint="CallNextHookEx")]
		private static extern int CallNextHook (int hHook, int ncode, int wParam, 
			ref keybHookStruct lParam);

		[DllImport("user32")]
		private static extern int UnhookWindowsHookEx (int hHook);

		public static bool IsKeyPressed(Keys key)
		{
			// The high bits of GetKeyState are set while the key is down.
			return (GetKeyState((int)key) & 0xF0000000L) > 0;
		}

		//define the delegate
		private delegate int KeyBoardCatcherDelegate(int code, int wparam, ref keybHookStruct lparam);
                
		private int keybhook;
		[MarshalAs(UnmanagedType.FunctionPtr)]
		private KeyBoardCatcherDelegate kbcatcher;

		public KeyboardHook()
		{
			// The delegate is kept in a field so it is not garbage collected while native code
			// still holds the hook pointer.
			kbcatcher = new KeyBoardCatcherDelegate(KeyBoardCatcher);
			// Thread id 0 makes the low-level hook global to the desktop; a zero handle means
			// hooking failed and the constructor throws.
			keybhook = SetWindowsHookEx(WH_KEYBOARD_LL, kbcatcher, 
				Marshal.GetHINSTANCE(this.GetType().Module).ToInt32(), 0);
			if (keybhook == 0)
  				throw new ExternalException("Error: "+Marshal.GetLastWin32Error().ToString() 
					+ "\r\nCould not hook keyboard");
		}

		private KeyEventHandler keyDownHandlers=null;
		private KeyEventHandler keyUpHandlers=null;


		public event KeyEventHandler KeyDown
		{
			add
			{
				lock(this) keyDownHandlers+=value;
			}
			remove
			{
				lock(this) keyDownHandlers-=value;
			}
		}
		public event KeyEventHandler KeyUp
		{
			add
			{
				lock(this) keyUpHandlers+=value;
			}
			remove
			{
				lock(this) keyUpHandlers-=value;
			}
		}
		private int KeyBoardCatcher(int hookcode, int wparam, ref keybHookStruct lparam)
		{
			//again we only want to pass the message along if
			//the code is hc_action
			if (hookcode ==HC_ACTION && (((wparam == wpKeyDown || wparam == wpSysKeyDown) && keyDownHandlers != null)
					|| ((wparam == wpKeyUp || wparam == wpSysKeyUp) && keyUpHandlers != null))) {
				try 
				{
					//the vkcode is the ascii rep of the key that was pressed
					//cast it to a Windows.Forms.Keys so .net can work with it
					Keys ks= (Keys)lparam.vkCode; 

					//stuff this into event args alla any .NET keyevent
					KeyEventArgs e=new KeyEventArgs(ks);

					if (wparam == wpKeyDown || wparam == wpSysKeyDown) {
						//raise the window keydown event
						keyDownHandlers(this, e);
					} else {
						keyUpHandlers(this, e);
					}
					//is the key to be ignored by the rest of the system
					if(e.Handled) return 1;
				} 
				catch {}
			}

			//next call
			return CallNextHook(keybhook, hookcode, wparam, ref lparam);	
		}
		public void Dispose()
		{
			UnhookWindowsHookEx(keybhook);
		}
	}
}
