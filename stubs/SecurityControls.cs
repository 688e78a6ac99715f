// Stand-in for the CMS host: its rights editor (PermissionSet) and user-profile link
// (ManageProfile) controls, in their plainest working form.
namespace Telerik.Security.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Security.Permissions;

    /// <summary>Shows a user name as plain text, whatever its mode.</summary>
    public class ManageProfile : WebControl
    {
        public enum Modes
        {
            Normal,
            View,
            LinkO,
        }

        public Modes Mode { get; set; }

        public string Username
        {
            get { return (string)ViewState["Username"] ?? string.Empty; }
            set { ViewState["Username"] = value; }
        }

        public string ViewTemplateUrl { get; set; }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Span; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(this.Username);
        }
    }

    /// <summary>
    /// Rights editor: each role against the CRUD rights, saved into the secured item's rights.
    /// </summary>
    public class PermissionSet : CompositeControl
    {
        private static readonly object EventUpdating = new object();

        public ISecured Item { get; set; }

        public event CancelEventHandler Updating
        {
            add { Events.AddHandler(EventUpdating, value); }
            remove { Events.RemoveHandler(EventUpdating, value); }
        }

        private static string[] AllRoles()
        {
            return Roles.Enabled ? Roles.GetAllRoles() : new string[0];
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            Table table = new Table();
            table.ID = "rights";
            TableRow header = new TableRow();
            header.Cells.Add(new TableHeaderCell());
            foreach (string name in CrudRights.Names)
            {
                header.Cells.Add(new TableHeaderCell { Text = name });
            }
            table.Rows.Add(header);
            foreach (string role in AllRoles())
            {
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell { Text = role });
                for (int i = 0; i < CrudRights.Names.Length; i++)
                {
                    TableCell cell = new TableCell();
                    CheckBox box = new CheckBox();
                    box.ID = role + "_" + CrudRights.Names[i];
                    cell.Controls.Add(box);
                    row.Cells.Add(cell);
                }
                table.Rows.Add(row);
            }
            Controls.Add(table);
            Button save = new Button();
            save.ID = "saveRights";
            save.Text = "Save";
            save.Click += new EventHandler(this.Save_Click);
            Controls.Add(save);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            Rights rights = this.Item == null ? new Rights() : this.Item.GetRights();
            foreach (string role in AllRoles())
            {
                int held;
                rights.TryGetValue(role, out held);
                for (int i = 0; i < CrudRights.Names.Length; i++)
                {
                    CheckBox box = (CheckBox)FindControl(role + "_" + CrudRights.Names[i]);
                    box.Checked = (held & (1 << i)) != 0;
                    box.Enabled = this.Enabled;
                }
            }
            FindControl("saveRights").Visible = this.Enabled;
        }

        private void Save_Click(object sender, EventArgs e)
        {
            if (!this.Enabled || this.Item == null)
            {
                return;
            }
            CancelEventArgs args = new CancelEventArgs();
            CancelEventHandler handler = (CancelEventHandler)Events[EventUpdating];
            if (handler != null)
            {
                handler(this, args);
            }
            if (args.Cancel)
            {
                return;
            }
            Rights rights = this.Item.GetRights();
            lock (rights)
            {
                foreach (string role in AllRoles())
                {
                    int value = 0;
                    for (int i = 0; i < CrudRights.Names.Length; i++)
                    {
                        if (((CheckBox)FindControl(role + "_" + CrudRights.Names[i])).Checked)
                        {
                            value |= 1 << i;
                        }
                    }
                    rights[role] = value;
                }
            }
        }
    }
}
