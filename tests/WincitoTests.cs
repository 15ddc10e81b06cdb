/*
 * Drives the Wincito form end to end. The static constructor sets the program path and writes a
 * shell script and a plugin. Each test then writes shortcuts.cito and config.cfg through Start and
 * acts on the live form through its text box, tray menu, reflection into non-public members and
 * real key presses sent with xdotool. Pump keeps the message loop running while a test waits for a
 * visible result, and Boxes closes message boxes from a timer so that calls that open them can
 * return. Dispose closes every open form and deletes the marker file, and the next Start
 * overwrites the shared files in Dir.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DefaultNamespace;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Each job of Wincito, through the real form under Xvfb, with its files written beside
/// Application.StartupPath first. Message boxes that a job shows are closed and counted by Boxes.
/// </summary>
public class WincitoTests : IDisposable
{
  /// <summary>
  /// __Internal resolves the symbol in the running process itself, here the Mono runtime, rather
  /// than in a separate library.
  /// </summary>
  [DllImport("__Internal")]
  static extern int mono_runtime_set_main_args(int argc, string[] argv);

  /// <summary>
  /// BaseDirectory ends with a separator, and trimming it lets every path below be built as Dir +
  /// "/" + name without a double slash.
  /// </summary>
  static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
  /// <summary>
  /// Script only creates the Ran file, so a test knows a command was launched by waiting for that
  /// file to appear.
  /// </summary>
  static readonly string Script = Dir + "/run.sh", Ran = Dir + "/ran";
  /// <summary>
  /// This is the configuration Start writes by default, and also what the form must write on a
  /// first run: full path and frame off, no startup entry, and hot key 20 (Caps Lock as a
  /// virtual-key code), which must be hit twice.
  /// </summary>
  const string Defaults = "showFullPath=false\nshowWindowFrame=false\nloadOnStartup=false\nhitTwice=true\nhotKey=20\n";

  static WincitoTests()
  {
    // As `mono Wincito.exe` started from the test's folder: Application.StartupPath is that folder.
    mono_runtime_set_main_args(1, new[] { Dir + "/Wincito.exe" });
    // calc.sh appears as the calc: shortcut in every test and echoes its arguments back after
    // "got".
    Directory.CreateDirectory(Dir + "/plugins");
    File.WriteAllText(Dir + "/plugins/calc.sh", "#!/bin/sh\necho \"got $*\"\n");
    File.WriteAllText(Script, "#!/bin/sh\ntouch '" + Ran + "'\n");
    // Both scripts need the execute bit because they are run as programs, and WaitForExit makes
    // sure it is set before any test starts.
    Process.Start("chmod", "+x '" + Script + "' '" + Dir + "/plugins/calc.sh'").WaitForExit();
  }

  public void Dispose()
  {
    // ToArray copies the list first, because disposing a form removes it from
    // Application.OpenForms while the loop is still enumerating it.
    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
      form.Dispose();
    // File.Delete does nothing when Ran is missing, so tests that never run the script need no
    // check.
    File.Delete(Ran);
  }

  /// <summary>
  /// Both files must be written before the form is constructed, since the form reads them while it
  /// loads. The 200 ms pump then lets its load and show events run before any assertion.
  /// </summary>
  static Wincito Start(string shortcuts, string config = Defaults)
  {
    Write("shortcuts.cito", shortcuts);
    Write("config.cfg", config);
    Wincito w = new Wincito(false);
    w.Show();
    Pump(() => false, 200);
    return w;
  }

  static void Write(string file, string text)
  {
    // A null text deletes the file, which Start_FirstRun uses so the form sees a first run and
    // writes its defaults.
    if (text == null)
      File.Delete(Dir + "/" + file);
    else
      File.WriteAllText(Dir + "/" + file, text);
  }

  static string Config() { return File.ReadAllText(Dir + "/config.cfg"); }

  /// <summary>
  /// Pumps messages until done holds or ms milliseconds pass, then returns done's last result. A
  /// caller can therefore assert either that something happened in time or, as with a single
  /// hot-key hit, that it did not. Each round sleeps 20 ms, so a check may come up to one round
  /// late.
  /// </summary>
  static bool Pump(Func<bool> done, int ms)
  {
    Stopwatch watch = Stopwatch.StartNew();
    while (!done() && watch.ElapsedMilliseconds < ms)
    {
      Application.DoEvents();
      System.Threading.Thread.Sleep(20);
    }
    return done();
  }

  /// <summary>Runs action, closing each message box that it opens; gives their captions.</summary>
  static List<string> Boxes(Action action)
  {
    List<string> captions = new List<string>();
    // A WinForms Timer ticks on the UI thread only while messages are pumped. A message box's
    // modal loop pumps them, so the tick can close the very box that is blocking action.
    using (Timer timer = new Timer { Interval = 100 })
    {
      timer.Tick += (s, e) => {
        // Boxes are matched by type name because that class is not public. ToArray again avoids
        // changing OpenForms while enumerating it.
        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
        {
          captions.Add(box.Text);
          box.Close();
        }
      };
      timer.Start();
      // The using block disposes the timer as soon as action returns, so any box shown afterwards
      // stays open.
      action();
    }
    return captions;
  }

  static void Xdotool(string args)
  {
    // Unlike Raise, these are real key presses through the X server. WaitForExit lets the presses
    // finish before Pump starts timing.
    Process.Start("xdotool", args).WaitForExit();
  }

  static void Raise(Control control, string handler, Keys key)
  {
    // Calls Control's protected OnKeyDown or OnKeyUp directly, which runs the control's key
    // handlers without a real key press or focus.
    typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
      .Invoke(control, new object[] { new KeyEventArgs(key) });
  }

  /// <summary>
  /// Assumes the text box is the form's first control.
  /// </summary>
  static TextBox Box(Wincito w) { return (TextBox) w.Controls[0]; }

  static void Enter(Wincito w, string text)
  {
    Box(w).Text = text;
    Raise(Box(w), "OnKeyDown", Keys.Return);
  }

  static NotifyIcon Tray(Wincito w)
  {
    // notifyIcon1 is private, so it is read by reflection.
    return (NotifyIcon) typeof(Wincito).GetField("notifyIcon1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
  }

  static MenuItem Menu(Wincito w, params int[] path)
  {
    // Each index in path picks an item one level deeper; for example, Menu(w, 2, 3) is the fourth
    // item under the third top-level item.
    Menu.MenuItemCollection items = Tray(w).ContextMenu.MenuItems;
    MenuItem item = null;
    foreach (int i in path)
    {
      item = items[i];
      items = item.MenuItems;
    }
    return item;
  }

  static T Find<T>(Form form, string name) where T : Control
  {
    // Single throws when the name matches no control or several, so a renamed control fails the
    // test at once.
    return (T) form.Controls.Find(name, true).Single();
  }

  static T Dialog<T>(Wincito w, int item) where T : Form
  {
    // Under the third tray item, index 0 opens ConfigForm and index 1 opens ConfigKey. Single
    // requires exactly one open dialog of that type.
    Menu(w, 2, item).PerformClick();
    return Application.OpenForms.OfType<T>().Single();
  }

  static void Add(ConfigForm cf, string shortcut, string command)
  {
    Find<TextBox>(cf, "txtShortcut").Text = shortcut;
    Find<TextBox>(cf, "txtCommand").Text = command;
    Find<Button>(cf, "btnAdd").PerformClick();
  }

  static string[] Suggestions(Wincito w)
  {
    // The list is sorted so the assertions do not depend on the order in the collection.
    return Box(w).AutoCompleteCustomSource.Cast<string>().OrderBy(s => s).ToArray();
  }

  [Fact]
  public void Start_LoadsPluginsAndShortcuts_ShowsTrayIconAndBox()
  {
    Wincito w = Start("run=" + Script + "\n");
    // calc: comes from the plugin folder and run from shortcuts.cito, and the tooltip counts both.
    Assert.Equal(new[] { "calc:", "run" }, w.shortcuts.Keys.Cast<string>().OrderBy(k => k));
    Assert.True(Tray(w).Visible);
    Assert.Equal("Wincito serving 2 shortcuts.", Tray(w).Text);
    Assert.Equal("All Shortcuts", Menu(w, 0).Text);
    Assert.True(w.Visible);
  }

  [Fact]
  public void Start_FirstRun_ShowsNoticesAndWritesDefaults()
  {
    // Start(null, null) deletes both files, and the two notices must come in this order.
    Assert.Equal(new[] { "Info", "Information" }, Boxes(() => Start(null, null)));
    Assert.Equal(Defaults, Config());
  }

  [Fact]
  public void Start_ShortcutsFile_SkipsDuplicateAndPluginLikeEntries()
  {
    Wincito w = null;
    // Two of the lines give an error box. The duplicate a=2 is dropped so the first value stays,
    // and b=c=d splits at its first '='.
    Assert.Equal(new[] { "Error", "Error" }, Boxes(() => w = Start("a=1\na=2\nx:=3\nb=c=d\nno entry\n")));
    Assert.Equal(new[] { "a", "b", "calc:" }, w.shortcuts.Keys.Cast<string>().OrderBy(k => k));
    Assert.Equal("1", w.shortcuts["a"]);
    Assert.Equal("c=d", w.shortcuts["b"]);
  }

  [Fact]
  public void HotKey_TwiceWithinASecondOpensTheBox_OnceDoesNot_EscapeHides_AltOnceOpensInSingleMode()
  {
    Wincito w = Start("");
    // Escape hides the form first, so the hot key has something to show.
    Raise(Box(w), "OnKeyDown", Keys.Escape);
    Assert.False(w.Visible);
    Xdotool("key Caps_Lock");
    Assert.False(Pump(() => w.Visible, 1500));
    // Two presses in one xdotool call land well inside the one-second window.
    Xdotool("key Caps_Lock Caps_Lock");
    Assert.True(Pump(() => w.Visible, 3000));
    // A second form with hot key 18, Alt as a virtual-key code, where one hit suffices.
    w = Start("", Defaults.Replace("hitTwice=true\nhotKey=20", "hitTwice=false\nhotKey=18"));
    Raise(Box(w), "OnKeyDown", Keys.Escape);
    Assert.False(w.Visible);
    Xdotool("key Alt_L");
    Assert.True(Pump(() => w.Visible, 3000));
  }

  [Fact]
  public void HotKey_ModifierSettingsMatchTheirLeftAndRightCodes_OthersOnlyThemselves()
  {
    Wincito w = Start("");
    MethodInfo keyMatches = typeof(Wincito).GetMethod("keyMatches", BindingFlags.NonPublic | BindingFlags.Instance);
    // Each row gives a setting, two codes it must match and one it must not. For example, 16
    // (Shift) matches 160 and 161 (left and right Shift) but not 162 (left Control), while 119
    // (F8) matches only itself and not 120 (F9).
    foreach (int[] codes in new[] { new[] { 16, 160, 161, 162 }, new[] { 17, 162, 163, 164 }, new[] { 18, 164, 165, 160 }, new[] { 119, 119, 119, 120 } })
    {
      w.curHotKey = codes[0];
      Assert.True((bool) keyMatches.Invoke(w, new object[] { codes[1] }));
      Assert.True((bool) keyMatches.Invoke(w, new object[] { codes[2] }));
      Assert.False((bool) keyMatches.Invoke(w, new object[] { codes[3] }));
    }
  }

  [Fact]
  public void Shortcut_EnterRunsItsCommand_ErrorBoxWhenItCannotRun()
  {
    Wincito w = Start("run=" + Script + "\nbroken=/nonexistent/prog\n");
    // The typed text follows the suggestion format "name - command", so only the part before the
    // first " - " selects the shortcut.
    Enter(w, "run - " + Script);
    Assert.True(Pump(() => File.Exists(Ran), 5000));
    Assert.False(w.Visible);
    Assert.Equal(new[] { "Error" }, Boxes(() => Enter(w, "broken")));
  }

  [Fact]
  public void CommandSplitting_ColonBeforeSeparatorMakesPlugin_ShortcutCutAtFirstSeparator()
  {
    Wincito w = Start("");
    MethodInfo extract = typeof(Wincito).GetMethod("extractCommand", BindingFlags.NonPublic | BindingFlags.Instance);
    Assert.True(w.isPluginCommand("calc: 1 - 2"));
    // The colon here comes only after the separator, so this stays an ordinary shortcut.
    Assert.False(w.isPluginCommand("notes - C:\\a.txt"));
    Assert.Equal("calc:", extract.Invoke(w, new object[] { "calc: 1 - 2" }));
    Assert.Equal("notes", extract.Invoke(w, new object[] { "notes - C:\\a.txt" }));
    Assert.Equal("a", extract.Invoke(w, new object[] { "a - /bin/x - y" }));
  }

  [Fact]
  public void Suggestions_ShortcutsAndPlugins_FollowFullPathAndReload()
  {
    Wincito w = Start("ed=C:\\Tools\\ed.exe\n");
    Assert.Equal(AutoCompleteMode.SuggestAppend, Box(w).AutoCompleteMode);
    // With full path off, a suggestion shows only the file name after the last backslash, and a
    // plugin is suggested as its name plus a space.
    Assert.Equal(new[] { "calc: ", "ed - ed.exe" }, Suggestions(w));
    // Settings item 3 toggles full path, and the suggestion list is rebuilt at once.
    Menu(w, 2, 3).PerformClick();
    Assert.Equal(new[] { "calc: ", "ed - C:\\Tools\\ed.exe" }, Suggestions(w));
    Write("shortcuts.cito", "vi=/usr/bin/vi\n");
    w.ReloadShortcuts();
    Assert.Equal(new[] { "calc: ", "vi - /usr/bin/vi" }, Suggestions(w));
  }

  [Fact]
  public void Plugin_RunsWithItsArgsAndShowsTheOutputInTheBox()
  {
    Wincito w = Start("");
    Enter(w, "calc: 2 - 3");
    // Trim drops the newline that echo adds to the plugin's output.
    Assert.Equal("got 2 - 3", Box(w).Text.Trim());
    Assert.True(w.Visible);
  }

  [Fact]
  public void BuiltIns_WincitoShowsAQuote_ConfigOpensShortcuts_ExitEnds()
  {
    Wincito w = Start("");
    // The quotes resource is ASCII text with one quote per line.
    string quotes = Encoding.ASCII.GetString((byte[]) new ResourceManager(typeof(Wincito)).GetObject("quotes"));
    Enter(w, "wincito");
    Assert.Contains(Box(w).Text, quotes.Split('\n'));
    Assert.NotEqual("", Box(w).Text);
    Enter(w, "config");
    Assert.Single(Application.OpenForms.OfType<ConfigForm>());
    Assert.False(w.Visible);
    Enter(w, "exit");
    Assert.True(w.IsDisposed);
  }

  [Fact]
  public void AllShortcuts_TreeSplitAtSpacesAndSorted_ClickRunsTheCommand()
  {
    // The double space in "msg  bye" still yields the word bye, so both entries share the msg
    // submenu.
    Wincito w = Start("zed=/x\nmsg hello=" + Script + "\nmsg  bye=/y\n");
    MenuItem all = Menu(w, 0);
    Assert.Equal(new[] { "calc:", "msg", "zed" }, all.MenuItems.Cast<MenuItem>().Select(m => m.Text));
    Assert.Equal(new[] { "bye", "hello" }, all.MenuItems[1].MenuItems.Cast<MenuItem>().Select(m => m.Text));
    // After sorting, index 1 is hello, whose command is Script.
    all.MenuItems[1].MenuItems[1].PerformClick();
    Assert.True(Pump(() => File.Exists(Ran), 5000));
  }

  [Fact]
  public void ConfigForm_Add_RefusesEmptyDuplicateAndPluginLikeNames()
  {
    Wincito w = Start("run=/bin/true\n");
    ConfigForm cf = Dialog<ConfigForm>(w, 0);
    // A blank name, a blank command, an existing name and a name with a colon must each be refused
    // with exactly one box.
    foreach (string[] entry in new[] { new[] { " ", "/bin/x" }, new[] { "x", " " }, new[] { "run", "/bin/x" }, new[] { "x:", "/bin/x" } })
    {
      Assert.Single(Boxes(() => Add(cf, entry[0], entry[1])));
    }
    // Only the run entry read from the file remains.
    Assert.Single(Find<ListView>(cf, "tblShortcuts").Items);
  }

  [Fact]
  public void ConfigForm_SaveWritesAfterAChangeAndReloads_CancelLeavesAll()
  {
    Wincito w = Start("run=/bin/true\nold=/bin/false\n");
    ConfigForm cf = Dialog<ConfigForm>(w, 0);
    ListView table = Find<ListView>(cf, "tblShortcuts");
    // Remove with nothing selected shows one box and removes nothing.
    Assert.Single(Boxes(() => Find<Button>(cf, "btnRemove").PerformClick()));
    table.Items[0].Selected = true;
    Find<Button>(cf, "btnRemove").PerformClick();
    Add(cf, "new one", "/bin/new");
    Assert.Equal(new[] { "Information" }, Boxes(() => Find<Button>(cf, "btnSave").PerformClick()));
    // Lines are written as name=command in table order.
    Assert.Equal("run=/bin/true\nnew one=/bin/new\n", File.ReadAllText(Dir + "/shortcuts.cito"));
    // "new one" shows up in the menu as the submenu new, split at its space.
    Assert.Equal(new[] { "calc:", "new", "run" }, Menu(w, 0).MenuItems.Cast<MenuItem>().Select(m => m.Text));

    cf = Dialog<ConfigForm>(w, 0);
    Add(cf, "zzz", "/bin/z");
    Find<Button>(cf, "btnCancel").PerformClick();
    cf = Dialog<ConfigForm>(w, 0);
    // Save with no change shows no box, and the zzz entry added before Cancel was never kept.
    Assert.Empty(Boxes(() => Find<Button>(cf, "btnSave").PerformClick()));
    Assert.Equal("run=/bin/true\nnew one=/bin/new\n", File.ReadAllText(Dir + "/shortcuts.cito"));
    Assert.False(w.shortcuts.ContainsKey("zzz"));
  }

  [Fact]
  public void ConfigKey_SaveSetsKeyAndModeAtOnce_AltTwiceWarns_CancelKeepsThem()
  {
    Wincito w = Start("");
    ConfigKey ck = Dialog<ConfigKey>(w, 1);
    // Keys.Menu is Alt, and with hit-twice still on, choosing it warns.
    Assert.Equal(new[] { "Warning" }, Boxes(() => Raise(Find<TextBox>(ck, "txtKey"), "OnKeyUp", Keys.Menu)));
    Raise(Find<TextBox>(ck, "txtKey"), "OnKeyUp", Keys.F8);
    Find<CheckBox>(ck, "chkTwice").Checked = false;
    Find<Button>(ck, "btnSave").PerformClick();
    // 119 is F8. The new key and single-hit mode take effect without a restart, as the real F8
    // press below shows.
    Assert.Contains("hitTwice=false\nhotKey=119\n", Config());
    Raise(Box(w), "OnKeyDown", Keys.Escape);
    Xdotool("key F8");
    Assert.True(Pump(() => w.Visible, 3000));

    ck = Dialog<ConfigKey>(w, 1);
    Raise(Find<TextBox>(ck, "txtKey"), "OnKeyUp", Keys.F9);
    Find<CheckBox>(ck, "chkTwice").Checked = true;
    Find<Button>(ck, "btnCancel").PerformClick();
    // Cancel keeps F8 and single-hit mode even though F9 and twice were chosen.
    Assert.Equal(119, w.curHotKey);
    Assert.False(w.hitTwice);
  }

  [Fact]
  public void Toggles_FullPathAndWindowFrame_TakeEffectAndAreSaved()
  {
    Wincito w = Start("");
    // Settings items 3 and 4 toggle full path and window frame.
    Menu(w, 2, 3).PerformClick();
    Menu(w, 2, 4).PerformClick();
    Assert.Equal(FormBorderStyle.Sizable, w.FormBorderStyle);
    Assert.Contains("showFullPath=true\nshowWindowFrame=true\n", Config());
    w.Dispose();
    // Starting again from the saved config shows that both settings are read back.
    w = Start("", Config());
    Assert.True(Menu(w, 2, 3).Checked);
    Assert.Equal(FormBorderStyle.Sizable, w.FormBorderStyle);
    Menu(w, 2, 4).PerformClick();
    Assert.Equal(FormBorderStyle.None, w.FormBorderStyle);
  }

  [Fact]
  public void LoadOnStartup_WritesAndDeletesTheRunValue()
  {
    const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
    Registry.CurrentUser.CreateSubKey(run).Close(); // the host's set-up, as the start command does
    Wincito w = Start("");
    Menu(w, 2, 5).PerformClick();
    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(run))
      Assert.Equal("\"" + Environment.GetCommandLineArgs()[0] + "\"", key.GetValue("Wincito"));
    Assert.Contains("loadOnStartup=true", Config());
    Menu(w, 2, 5).PerformClick();
    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(run))
      Assert.Null(key.GetValue("Wincito"));
    Assert.Contains("loadOnStartup=false", Config());
  }

  [Fact]
  public void HelpAndAbout_ShowTheirBoxes()
  {
    Wincito w = Start("");
    Assert.Equal(new[] { "Help", "About" }, Boxes(() => { Menu(w, 4).PerformClick(); Menu(w, 5).PerformClick(); }));
  }

  [Fact]
  public void ExitMenu_EndsTheProgram()
  {
    Wincito w = Start("");
    // Item 7 ends the program, which disposes the form.
    Menu(w, 7).PerformClick();
    Assert.True(w.IsDisposed);
  }
}
