/*
 * Renders a select element named by the control's UniqueID, with its child nodes written inside it
 * by the base rendering. On postback it marks as selected each node whose Value equals the posted
 * value and clears every other mapped node. Nodes come from markup through AddParsedSubObject or
 * from code through Nodes. LoadPostData builds a value-keyed map from the root nodes, and
 * MapNodesByValue lets each root add its own entries to that map.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;

namespace Valbeto.Glow
{
	/// <summary>
	/// Shows its <see cref="TreeNode" />s as indented options of a select; the posted choice
	/// stays selected.
	/// </summary>
	[ParseChildren(false)]
	public class Tree : Control, IPostBackDataHandler
	{
		internal TreeNodeCollection RootNodes;

		public Tree()
		{
			RootNodes = new TreeNodeCollection(this);
		}

		public TreeNodeCollection Nodes
		{
			get { return RootNodes; }
		}

		protected override void AddParsedSubObject(object obj)
		{
			if (obj is TreeNode)
			{
				Nodes.Add((TreeNode)obj);
				return;
			}
			// Literal text, such as whitespace between node tags in markup, is dropped without
			// error, while any other child type throws.
			if (!(obj is LiteralControl))
				throw new InvalidOperationException("Valbeto.Glow.Tree cannot have children of type " + obj.GetType().FullName + ".  Valbeto.Glow.Tree must have nodes of type Valbeto.Glow.TreeNode or literal text");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.RenderBeginTag(HtmlTextWriterTag.Select);
			base.Render(writer);
			writer.RenderEndTag();
		}

		#region IPostBackDataHandler Members

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string value = postCollection[postDataKey];
			// When nothing is posted under the key, every node keeps its current selection.
			if (value == null)
				return false;

			Dictionary<string, TreeNode> nodes = new Dictionary<string, TreeNode>();
			foreach (TreeNode node in Nodes)
			{
				// Map entries share keys, so a later node with the same value replaces an earlier
				// one; if two nodes both use "a", only the later one can become selected.
				nodes[node.Value] = node;
				node.MapNodesByValue(nodes);
			}

			foreach (TreeNode node in nodes.Values)
				node.IsSelected = node.Value == value;

			// LoadPostData always returns false, so the empty RaisePostDataChangedEvent is never
			// requested.
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		#endregion
	}
}
