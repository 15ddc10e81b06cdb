/*
 * A menu item that keeps a command string next to its shown text and returns it from getCommand.
 */
using System;
using System.Windows.Forms;

namespace DefaultNamespace
{
  public class CommandMenuItem: MenuItem
  {
    private String command;
    public CommandMenuItem(String name, String command)
    {
      this.Text = name;
      this.command = command;
    }
    public String getCommand() { return command; }
  }
}
