/*
 * A tree node holding a short name, a full name and an unsorted list of children.
 * getOrAddChildNodeForName returns an existing child with the same name or appends a new one, so
 * repeated names merge into one branch. sort then orders every level by name through CompareTo.
 */
using System;
using System.Collections;

namespace DefaultNamespace
{
  public class TreeNode: IComparable
  {
    private ArrayList children;
    private String name;
    private String fullname;

    public TreeNode(String name, String fullname)
    {
      this.children = new ArrayList();
      this.name = name;
      this.fullname = fullname;
    }

    public TreeNode getOrAddChildNodeForName(String name, String fullname)
    {
      foreach (TreeNode child in children)
      {
	// Matching uses the name only; an existing child keeps the fullname it was created with.
	if (name.Equals(child.getName()))
	  return child;
      }
      TreeNode result = new TreeNode(name, fullname);
      children.Add(result);
      return result;
    }
    public String getName() { return name; } 
    public String getFullname() { return fullname; }
    public ArrayList getKids() { return children; } 

    public void sort()
    {
      children.Sort();
      foreach (TreeNode child in children)
	child.sort();
    }
    /// <summary>
    /// String.CompareTo is culture-sensitive; a non-TreeNode argument throws ArgumentException,
    /// which ArrayList.Sort passes on.
    /// </summary>
    public int CompareTo(Object obj) 
    {
      if (obj is TreeNode) 
      {
	TreeNode v = (TreeNode)obj;
	return this.name.CompareTo(v.getName());
      }
      throw(new ArgumentException("object is not a TreeNode"));
    }
  }
}
