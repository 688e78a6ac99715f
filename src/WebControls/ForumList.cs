/*
 * Lists forums, with one inner GridView per category inside a repeater plus a separate GridView
 * for forums without a category. CreateChildControls creates a ForumManager, puts the provider's
 * template into a ForumListContainer, binds categories to the repeater and uncategorized forums to
 * their grid, and attaches the same row handlers to every grid. Row binding fills each forum's
 * name, description, status and first returned post. Its OpenForum command redirects to
 * SingleForumPage with the forum's ID. SingleForumPage is kept in control state so it survives
 * postbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

using Telerik.Forums.Resources;
using Telerik.Framework.Web;
using Telerik.Cms.Web.UI;

namespace Telerik.Forums.WebControls
{
    /// <summary>
    /// A control that displays a list of all the forums in database, grouped by Categories
    /// </summary>
    [ToolboxData("<{0}:ForumList runat=\"server\"></{0}:ForumList>")]
    public class ForumList : CompositeControl, IEmptyControl, IForumList
    {
        #region Variables & Properties
        /// <summary>
        /// Rebuilt on every CreateChildControls. IsEmpty reads it too, so child controls must exist
        /// before IsEmpty is called.
        /// </summary>
        protected ForumManager manager; //The forum manager component
        protected string providerName; //The forum manager provider name
        protected IList dataSourceCategories; //All categories and their respective forums
        protected IList dataSourceUncategorized; //The forums that are not within a category
        protected ITemplate forumListTemplate; //The user's selected (or default) template
        protected ForumListContainer container; //The container of the user's template

        protected string singleForumPage; //The page where each forum will be opened

        [WebSysCategory("Data")]
        public virtual string ProviderName
        {
            get
            {
                // A null or empty value is replaced by ForumManager.DefaultProviderName and
                // stored, so later reads return that default.
                if (string.IsNullOrEmpty(providerName))
                {
                    providerName = ForumManager.DefaultProviderName;
                }

                return providerName;
            }
            set
            {
                providerName = value;
            }
        }

        [Browsable(true)]
        [WebEditor("Telerik.Cms.Web.UI.CmsUrlWebEditor, Telerik.Cms")]
        [WebSysDescription("Description_SingleForumPage")]
        public string SingleForumPage
        {
            get { return singleForumPage; }
            set { singleForumPage = value; }
        }
        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (Page != null)
            {
                // Registration is what makes the page call LoadControlState and SaveControlState.
                // Without it, SingleForumPage would not come back on postback.
                Page.RegisterRequiresControlState(this);
            }
        }

        #region Markup and layout
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        private class DefaultForumListTemplate : ITemplate
        {
            public void InstantiateIn(Control container)
            {
            }
        }

        /// <summary>
        /// Finds the template's controls by ID and caches them. The template must supply
        /// Uncategorized, uncategorizedHeader and forumsRepeater.
        /// </summary>
        protected class ForumListContainer : GenericContainer<ForumList>
        {
            //The Gridview that holds all the forums that are not within categories
            private GridView uncategorized;

            //The TextControl that represents the title above the uncategorized forums
            //It is hidden if uncategorized forums are not present
            private ITextControl uncategorizedHeader;

            //A repeater that will loop through the categories and inside an uncategorized gridview
            //will display their forums
            private Repeater forumsRepeater;

            private bool optionalLoaded;

            public ForumListContainer(ForumList owner)
                : base(owner)
            {
            }

            public GridView Uncategorized
            {
                get
                {
                    if (uncategorized == null)
                    {
                        uncategorized = this.FindRequiredControl<GridView>("Uncategorized");
                    }

                    return uncategorized;
                }
            }

            public ITextControl UncategorizedHeader
            {
                get
                {
                    if (uncategorizedHeader == null)
                    {
                        // Found as Control and cast to ITextControl, so any text control such as a
                        // Label or Literal can serve as the header.
                        uncategorizedHeader = this.FindRequiredControl<Control>("uncategorizedHeader") as ITextControl;
                    }

                    return uncategorizedHeader;
                }
            }

            public Repeater ForumsRepeater
            {
                get
                {
                    if (forumsRepeater == null)
                    {
                        forumsRepeater = this.FindRequiredControl<Repeater>("forumsRepeater");
                    }

                    return forumsRepeater;
                }
            }
        }
        #endregion

        #region Render

        #region ControlState
        protected override void LoadControlState(object savedState)
        {
            if (savedState != null)
            {
                // savedState is the one-element array written by SaveControlState, and index 0
                // holds SingleForumPage.
                object[] myState = (object[])savedState;
                this.singleForumPage = myState[0] as string;
            }
        }

        protected override object SaveControlState()
        {
            // Only SingleForumPage is kept here. Everything else is rebuilt from the manager on
            // each request.
            object[] myState = new object[1];
            myState[0] = this.singleForumPage;
            return myState;
        }
        #endregion ControlState

        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            // Reads the field rather than the ProviderName getter, so the same default is applied
            // here.
            if (string.IsNullOrEmpty(providerName))
            {
                providerName = ForumManager.DefaultProviderName;  
            }

            // A fresh manager is created on every build, using the resolved provider name.
            manager = new ForumManager(providerName);

            container = new ForumListContainer(this);

            //Use the default template if no template is specified.
            if (forumListTemplate == null)
            {
                // The provider's ForumListTemplate setting is passed to GetTemplate, with
                // DefaultForumListTemplate as the type argument. A template already held in the
                // field is reused.
                forumListTemplate = ControlUtils.GetTemplate<DefaultForumListTemplate>(manager.Provider.ForumListTemplate);
            }

            // The container is filled from the template and then added, so the container's lookups
            // below can find the template's controls.
            forumListTemplate.InstantiateIn(container);
            this.Controls.Add(container);

            //databind
            this.dataSourceCategories = manager.GetCategories();
            this.dataSourceUncategorized = manager.GetForumsUncategorized(true);

            //hide the header if no uncategorized forums are present
            ((Control)this.container.UncategorizedHeader).Visible = (dataSourceUncategorized.Count == 0) ? false : true;

            // Handlers are attached before DataBind so ItemCreated and ItemDataBound fire for each
            // category during this binding.
            this.container.ForumsRepeater.DataSource = dataSourceCategories;
            this.container.ForumsRepeater.ItemDataBound += new RepeaterItemEventHandler(ForumsRepeater_ItemDataBound);
            this.container.ForumsRepeater.ItemCreated += new RepeaterItemEventHandler(ForumsRepeater_ItemCreated);
            this.container.ForumsRepeater.DataBind();

            // The uncategorized grid gets the same three row handlers as the grids inside the
            // repeater.
            this.container.Uncategorized.DataSource = dataSourceUncategorized;
            this.container.Uncategorized.RowDataBound += new GridViewRowEventHandler(ForumsGrid_RowDataBound);
            this.container.Uncategorized.RowCommand += new GridViewCommandEventHandler(ForumsGrid_RowCommand);
            this.container.Uncategorized.RowCreated += new GridViewRowEventHandler(ForumsGrid_RowCreated);
            this.container.Uncategorized.DataBind();
        }

        /// <summary>
        /// Runs for each row as it is created, including when rows are rebuilt on postback. The
        /// profile link mode is therefore set even when no data binding happens.
        /// </summary>
        private void ForumsGrid_RowCreated(object sender, GridViewRowEventArgs e)
        {
            GridViewRow row = e.Row;

            if (row.RowType == DataControlRowType.DataRow)
            {
                // Every data row template must contain a lastPostAuthor control of this profile
                // type.
                Telerik.Security.WebControls.ManageProfile lastPostAuthor = row.FindControl("lastPostAuthor") as Telerik.Security.WebControls.ManageProfile;
                lastPostAuthor.Mode = Telerik.Security.WebControls.ManageProfile.Modes.LinkO;
            }
        }

        private void ForumsGrid_RowCommand(Object sender, GridViewCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                // The URL is SingleForumPage followed by ?mode=singleForum&forum= and the forum
                // ID. Response.Redirect ends the current response.
                case "OpenForum":
                    HttpContext.Current.Response.Redirect(this.singleForumPage + "?mode=singleForum&forum=" + e.CommandArgument);
                    break;
            }
        }

        /// <summary>
        /// Protected virtual so derived lists can change how rows are filled. It is attached to the
        /// uncategorized grid and to every category grid.
        /// </summary>
        protected virtual void ForumsGrid_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            GridViewRow row = e.Row;
                        
            if (row.RowType == DataControlRowType.DataRow)
            {
                // This control is cast to LinkButton below to set its command, so the template
                // must use a LinkButton here.
                IButtonControl forumLink = row.FindControl("btnOpenForum") as IButtonControl;
                forumLink.Text = (row.DataItem as IForum).Name;
                string id = ((IForum)row.DataItem).ID.ToString();

                (forumLink as LinkButton).CommandName = "OpenForum";
                //set the link to this forum upon click
                (forumLink as LinkButton).CommandArgument = id;

                //set the forum's description
                ITextControl forumDescription = row.FindControl("lblDescription") as ITextControl;
                forumDescription.Text = (row.DataItem as IForum).Description;

                //set the forum's status
                ITextControl status = row.FindControl("forumStatus") as ITextControl;
                // Each known status sets both the label text and a CSS class on the first cell.
                // Any other value leaves both untouched.
                switch (((IForum)row.DataItem).Status)
                {
                    case ForumStatus.Hidden:
                        status.Text = Messages.PostStatus_Hidden;
                        row.Cells[0].CssClass = "hidden";
                        break;
                    case ForumStatus.Locked:
                        status.Text = Messages.PostStatus_Locked;
                        row.Cells[0].CssClass = "locked";
                        break;
                    case ForumStatus.Visible:
                        status.Text = Messages.PostStatus_Visible;
                        row.Cells[0].CssClass = "visible";
                        break;
                }

                //get the posts in this forum
                IList posts = manager.GetForumPosts(((IForum)row.DataItem).ID);

                //set the post's author and date created
                ITextControl lastPostDate = row.FindControl("lastPostDate") as ITextControl;
                Telerik.Security.WebControls.ManageProfile lastPostAuthor = row.FindControl("lastPostAuthor") as Telerik.Security.WebControls.ManageProfile;
                ITextControl by = row.FindControl("byText") as ITextControl;
                Label noPosts = row.FindControl("noPosts") as Label;
                IButtonControl goToPost = row.FindControl("goToPost") as IButtonControl;
                // Both the forum name link and the last-post link use OpenForum, so either one
                // redirects to the forum page.
                goToPost.CommandName = "OpenForum";

                //there are posts in this forum
                if (posts.Count > 0)
                {
                    noPosts.Visible = false;
                    // Only the first post returned by GetForumPosts supplies the date, author and
                    // link shown in the row.
                    lastPostDate.Text = ((IPost)posts[0]).DateCreated.ToString();
                    lastPostAuthor.Username = ((IPost)posts[0]).Owner;
                    // The argument comes from the post's ForumID object, which gives the ID of the
                    // forum the post belongs to.
                    goToPost.CommandArgument = ((IPost)posts[0]).ForumID.ID.ToString();
                }
                else
                {
                    (by as WebControl).Visible = false;
                    // With no posts, the row shows only the "no posts" label and hides the author,
                    // the "by" text and the link.
                    noPosts.Visible = true;
                    lastPostAuthor.Visible = false;
                    (goToPost as WebControl).Visible = false;
                }
            }

        }

        private void ForumsRepeater_ItemCreated(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;
            // Header, footer and separator items have no inner grid, so only data items are
            // handled.
            if (item.ItemType == ListItemType.Item ||
                item.ItemType == ListItemType.AlternatingItem)
            {
                GridView forums = item.FindControl("inner") as GridView;
                //Attach the Row_DataBound event handler
                forums.RowDataBound += new GridViewRowEventHandler(ForumsGrid_RowDataBound);
                // Attached in ItemCreated so the handlers are in place before the inner grid binds
                // in ItemDataBound, and also when items are rebuilt on postback.
                forums.RowCommand += new GridViewCommandEventHandler(ForumsGrid_RowCommand);
                forums.RowCreated += new GridViewRowEventHandler(ForumsGrid_RowCreated);
            }            
        }

        private void ForumsRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            RepeaterItem item = e.Item;
            if (item.ItemType == ListItemType.Item ||
                item.ItemType == ListItemType.AlternatingItem)
            {
                //the gridview that represents the forums within the category
                GridView forums = item.FindControl("inner") as GridView;

                //get all the forums in the category
                IList list = manager.GetForums(((ICategory)item.DataItem).ID, true);
                // A category with no forums is hidden. Its grid is still bound, with the empty
                // list.
                if (list.Count <= 0)
                {
                    item.Visible = false;
                }

                //do the databind to each gridview
                forums.DataSource = list;
                // Binding here fires ForumsGrid_RowDataBound for each forum in this category.
                forums.DataBind();
            }
        }
        #endregion

        #region IEmptyControl
        [Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                // Queries the manager on every read. The list counts as empty only when
                // GetForums(true) returns no forums.
                bool isEmpty = true;
                if (manager.GetForums(true).Count > 0)
                {
                    isEmpty = false;
                }

                return isEmpty;
            }
        }

        public string SetEmptyControlDefaultMessage()
        {
            // Returns the resource text shown when the list has no forums.
            return Messages.ForumListEdit_Instruction;
        }
        #endregion
    }
}
