// Stand-in for the host's rich-text, tree and grid controls: a text area for the editor, a list
// of check boxes for the tree, and a GridView for the grid.
namespace Telerik.Web.UI
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>Rich-text editor: a text area whose Content survives the postback.</summary>
    [ValidationProperty("Content")]
    public class RadEditor : TextBox
    {
        public RadEditor()
        {
            this.TextMode = TextBoxMode.MultiLine;
            this.Rows = 8;
            this.Columns = 60;
        }

        public string Content
        {
            get { return this.Text; }
            set { this.Text = value; }
        }
    }

    public class RadTreeNodeCollection : Collection<RadTreeNode>
    {
        private readonly RadTreeView tree;
        private readonly RadTreeNode parent;

        internal RadTreeNodeCollection(RadTreeView tree, RadTreeNode parent)
        {
            this.tree = tree;
            this.parent = parent;
        }

        protected override void InsertItem(int index, RadTreeNode item)
        {
            item.TreeView = this.tree ?? (this.parent == null ? null : this.parent.TreeView);
            base.InsertItem(index, item);
        }
    }

    public class RadTreeNode
    {
        private bool isChecked;
        private RadTreeNodeCollection nodes;
        private RadTreeView treeView;

        public RadTreeNode(string text) : this(text, text) { }

        public RadTreeNode(string text, string value)
        {
            this.Text = text;
            this.Value = value;
        }

        public string Text { get; set; }

        public string Value { get; set; }

        public bool Expanded { get; set; }

        public RadTreeView TreeView
        {
            get { return this.treeView; }
            internal set
            {
                this.treeView = value;
                foreach (RadTreeNode child in this.Nodes)
                {
                    child.TreeView = value;
                }
            }
        }

        public RadTreeNodeCollection Nodes
        {
            get { return this.nodes ?? (this.nodes = new RadTreeNodeCollection(null, this)); }
        }

        /// <summary>On a postback the posted check box, as if loaded after the nodes were made; else what code set.</summary>
        public bool Checked
        {
            get { return (this.TreeView == null ? null : this.TreeView.IsPosted(this.Value)) ?? this.isChecked; }
            set { this.isChecked = value; }
        }
    }

    /// <summary>Renders its nodes as nested lists with a check box each.</summary>
    public class RadTreeView : WebControl
    {
        private RadTreeNodeCollection nodes;

        public RadTreeNodeCollection Nodes
        {
            get { return this.nodes ?? (this.nodes = new RadTreeNodeCollection(this, null)); }
        }

        internal bool? IsPosted(string value)
        {
            if (this.Page == null || !this.Page.IsPostBack)
            {
                return null;
            }
            string[] posted = this.Page.Request.Form.GetValues(this.UniqueID);
            return posted != null && System.Array.IndexOf(posted, value) >= 0;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderNodes(writer, this.Nodes);
        }

        private void RenderNodes(HtmlTextWriter writer, IEnumerable<RadTreeNode> list)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (RadTreeNode node in list)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                // Every node gets a check box here, while the library's tree view shows check
                // boxes only when its CheckBoxes property is turned on.
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, node.Value);
                if (node.Checked)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                }
                if (!this.Enabled)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.WriteEncodedText(node.Text);
                // Child nodes are always rendered, whatever their Expanded value, while the
                // library's tree view hides the children of a collapsed node.
                if (node.Nodes.Count > 0)
                {
                    RenderNodes(writer, node.Nodes);
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    /// <summary>Grid: a GridView whose master table's columns are its own.</summary>
    public class RadGrid : GridView
    {
        /// <summary>
        /// Returns the grid itself, so settings made on the master table land on this GridView; the
        /// library's RadGrid returns a separate GridTableView here.
        /// </summary>
        public RadGrid MasterTableView
        {
            get { return this; }
        }
    }
}
