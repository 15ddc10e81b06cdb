using System;
using System.Windows.Forms;

namespace ShellLib
{
  /// <summary>
  /// Autocomplete for an edit control, from the strings of a list source. The work is handed to the
  /// TextBox's own autocomplete: on Windows that is the shell's, under Mono it is Mono's.
  /// </summary>
  public class ShellAutoComplete
  {
    /// <summary>
    /// The shell's ACO_ option flags.
    /// </summary>
    [Flags]
    public enum AutoCompleteOptions
    {
      None = 0,
      AutoSuggest = 0x1,
      AutoAppend = 0x2,
      UseTab = 0x10,
      UpDownKeyDropsList = 0x20
    }

    public IntPtr EditHandle = IntPtr.Zero;
    public AutoCompleteOptions ACOptions = AutoCompleteOptions.None;
    public SourceCustomList ListSource = null;

    /// <summary>
    /// Each call replaces the list that the edit control completes from; false turns it off.
    /// </summary>
    public void SetAutoComplete(bool enable)
    {
      TextBox edit = (TextBox) Control.FromHandle(EditHandle);
      AutoCompleteMode mode = AutoCompleteMode.None;
      if (enable)
      {
	AutoCompleteStringCollection list = new AutoCompleteStringCollection();
	list.AddRange(ListSource.StringList);
	edit.AutoCompleteCustomSource = list;
	edit.AutoCompleteSource = AutoCompleteSource.CustomSource;
	if ((ACOptions & AutoCompleteOptions.AutoSuggest) != 0)
	  mode = (ACOptions & AutoCompleteOptions.AutoAppend) != 0 ? AutoCompleteMode.SuggestAppend : AutoCompleteMode.Suggest;
	else if ((ACOptions & AutoCompleteOptions.AutoAppend) != 0)
	  mode = AutoCompleteMode.Append;
      }
      edit.AutoCompleteMode = mode;
    }
  }

  /// <summary>
  /// A fixed list of strings to complete from.
  /// </summary>
  public class SourceCustomList
  {
    public string[] StringList = new string[0];
  }
}
