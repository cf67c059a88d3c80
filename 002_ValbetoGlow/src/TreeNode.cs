/*
 * A tree node control whose properties live in view state. It renders as an HTML option whose
 * label is indented by two non-breaking spaces for each ancestor below the Tree, so a hierarchy
 * appears as a flat list. Child nodes are kept in a TreeNodeCollection. Its helper methods walk
 * the subtree depth-first to serialize client HTML, node states or values, to map nodes by Value,
 * and to search by value or by reference. Text and Html fall back on each other when only one is
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;

#pragma warning disable 1591
namespace Valbeto.Glow
{
	[ParseChildren(false)]
	public class TreeNode:
		Control
	{
		/// <summary>
		/// Set only by the internal constructor and exposed as IsNew.
		/// </summary>
		internal bool Created;
		internal TreeNodeCollection ChildNodes;

		internal TreeNode(string html, string text, string value, bool isNew)
		{
			this.Html = html;
			this.Text = text;
			this.Value = value;
			this.Created = isNew;
			this.ChildNodes = new TreeNodeCollection(this);
		}

		public TreeNode(string html, string text, string value)
		{
			this.Html = html;
			this.Text = text;
			this.Value = value;
			this.ChildNodes = new TreeNodeCollection(this);
		}

		public TreeNode(string text, string value)
		{
			this.Text = text;
			this.Value = value;
			this.ChildNodes = new TreeNodeCollection(this);
		}

		public TreeNode(string text)
		{
			this.Text = text;
			// Value defaults to the text.
			this.Value = text;
			this.ChildNodes = new TreeNodeCollection(this);
		}

		public TreeNode()
		{
			this.ChildNodes = new TreeNodeCollection(this);
		}

		public TreeNodeCollection Nodes
		{
			get { return this.ChildNodes; }
		}

		/// <summary>
		/// Gets a bool value indicating whether this is a new node
		/// </summary>
		public bool IsNew
		{
			get { return this.Created; }
		}

		public string Text
		{
			get {
				string html = WebControlUtils.GetStringFromViewState(ViewState, "Html", string.Empty);
				string text = WebControlUtils.GetStringFromViewState(ViewState, "Text", string.Empty);

				// With no stored text, Text is the stored Html passed through RemoveHtml, while
				// Html returns the stored text when no Html is stored.
				if(string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(html))
					return WebControlUtils.RemoveHtml(html);

				return text;
			}
			set {
				// Clears any child controls when Text is set.
				if(HasControls())
					this.Controls.Clear();

				ViewState["Text"] = value;
			}
		}

		public string Html
		{
			get {
				string html = WebControlUtils.GetStringFromViewState(ViewState, "Html", string.Empty);
				string text = WebControlUtils.GetStringFromViewState(ViewState, "Text", string.Empty);

				if(string.IsNullOrEmpty(html) && !string.IsNullOrEmpty(text))
					return text;

				return html;
			}
			set { ViewState["Html"] = value; }
		}

		public string Value
		{
			get { return WebControlUtils.GetStringFromViewState(ViewState, "Value", string.Empty); }
			set { ViewState["Value"] = value; }
		}

		public bool CanHaveChildren
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "CanHaveChildren", true); }
			set { ViewState["CanHaveChildren"] = value; }
		}

		public bool IsExpanded
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "IsExpanded", true); }
			set { ViewState["IsExpanded"] = value; }
		}

		internal bool IsSelected
		{
			get { return WebControlUtils.GetBoolFromViewState(ViewState, "IsSelected", false); }
			set { ViewState["IsSelected"] = value; }
		}

		public bool IsLoaded
		{
			get {
				// An expanded node always counts as loaded; the stored flag, which defaults to
				// true, matters only for a collapsed node.
				if(IsExpanded)
					return true;

				return WebControlUtils.GetBoolFromViewState(ViewState, "IsLoaded", true);
			}
			set { ViewState["IsLoaded"] = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if(!(this.Parent is Tree) && !(this.Parent is TreeNode))
				throw new InvalidOperationException("Valbeto.Glow.TreeNode must reside within a Valbeto.Glow.Tree or other Valbeto.Glow.TreeNode");

			StringBuilder prefix = new StringBuilder();
			// This counts the ancestors between the node and the Tree. A direct child of the Tree
			// gets no prefix, and a grandchild gets two non-breaking spaces.
			for(Control parent = Parent; !(parent is Tree); parent = parent.Parent)
				prefix.Append("\xa0\xa0");

			writer.AddAttribute(HtmlTextWriterAttribute.Value, this.Value);

			if(IsSelected)
				writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");

			writer.RenderBeginTag(HtmlTextWriterTag.Option);

			HttpUtility.HtmlEncode(prefix.ToString(), writer);
			HttpUtility.HtmlEncode(this.Text, writer);

			writer.RenderEndTag();
			// This runs after the option is closed, so children render as following sibling
			// options rather than nested ones.
			base.Render(writer);
		}

		protected override void AddParsedSubObject(object obj)
		{
			if(obj is TreeNode)
			{
				this.Nodes.Add((TreeNode)obj);
				return;
			}
			// Literal text is discarded, child TreeNodes go into Nodes, and any other type throws.
			if(!(obj is LiteralControl))
				throw new InvalidOperationException("Valbeto.Glow.TreeNode cannot have children of type " + obj.GetType().FullName + ".  Valbeto.Glow.TreeNodes must have nodes of tpye Valbeto.Glow.TreeNode or literal text");
		}

		/// <summary>
		/// Writes one quoted entry per descendant, in depth-first order and separated by ";". The
		/// entry holds the JavaScript-encoded Html only when it differs from Text and is empty
		/// quotes otherwise, so a plain child followed by one with Html "&lt;b&gt;B&lt;/b&gt;"
		/// gives '' then the encoded '&lt;b&gt;B&lt;/b&gt;'. A builder that already holds text gets
		/// a leading ";".
		/// </summary>
		internal void AppendClientNodes(StringBuilder sb)
		{
			foreach(TreeNode child in this.Nodes)
			{
				if(sb.Length > 0) sb.Append(";");

				sb.Append("'");

				if(child.Text != child.Html)
					sb.Append(WebControlUtils.EncodeForJavaScript(child.Html));

				sb.Append("'");

				if(child.Nodes.Count > 0)
					child.AppendClientNodes(sb);
			}
		}

		/// <summary>
		/// Each entry is level|value|state|children. The state is n for not loaded, e for expanded
		/// and c for collapsed; the last field is e when children are allowed and c when not. An
		/// expanded top-level child valued "a b" gives "0|a+b|e|e".
		/// </summary>
		internal void AppendNodeStates(StringBuilder sb, int level)
		{
			foreach(TreeNode child in this.Nodes)
			{
				if(sb.Length > 0) sb.Append(";");

				sb.Append(level);
				sb.Append("|");
				sb.Append(HttpUtility.UrlEncode(child.Value));
				sb.Append("|");

				if(!child.IsLoaded)
					sb.Append("n");
				else if(child.IsExpanded)
					sb.Append("e");
				else
					sb.Append("c");

				sb.Append("|");
				sb.Append(child.CanHaveChildren ? "e" : "c");

				if(child.Nodes.Count > 0)
					child.AppendNodeStates(sb, level + 1);
			}
		}

        /// <summary>
        /// Same walk and separators as AppendNodeStates, but each entry is only level|value.
        /// </summary>
        internal void AppendNodeValues(StringBuilder sb, int level)
        {
            foreach (TreeNode child in this.Nodes)
            {
                if (sb.Length > 0) sb.Append(";");

                sb.Append(level);
                sb.Append("|");
                sb.Append(HttpUtility.UrlEncode(child.Value));
                if(child.Nodes.Count > 0)
                    child.AppendNodeValues(sb, level + 1);
            }
        }

		internal void MapNodesByValue(Dictionary<string, TreeNode> dictionary)
		{
			foreach(TreeNode child in this.Nodes)
			{
				// For duplicate values the node met last in depth-first order wins.
				dictionary[child.Value] = child;

				if(child.Nodes.Count > 0)
					child.MapNodesByValue(dictionary);
			}
		}

		/// <summary>
		/// Searches descendants only, not this node, and returns the first match in depth-first
		/// preorder; for duplicates this is the earliest node, unlike MapNodesByValue.
		/// </summary>
		public TreeNode GetNodeByValue(string value)
		{
			foreach(TreeNode child in this.Nodes)
			{
				if(child.Value == value) return child;
				if(child.Nodes.Count > 0)
				{
					TreeNode found = child.GetNodeByValue(value);
					if(found != null)
						return found;
				}
			}

			return null;
		}

		/// <summary>
		/// Compares by reference through all descendants, not only direct children.
		/// </summary>
		public bool IsChild(TreeNode node)
		{
			foreach(TreeNode tn in this.Nodes)
				if(object.ReferenceEquals(node, tn))
					return true;
				else if(tn.Nodes.Count > 0 && tn.IsChild(node))
					return true;

			return false;
		}
	}
}
#pragma warning restore 1591
