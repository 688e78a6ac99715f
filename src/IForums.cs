/*
 * Declares the data shapes of the forums module and the settings of its list and page controls.
 * Categories hold forums, forums hold posts, and each post links to its parent post, its thread
 * and its forum object.
 */
using System;
using System.Collections.Generic;
using Telerik.Forums.WebControls;

namespace Telerik.Forums
{
    internal interface ISingleThread
    {
        string ProviderName { get; set; }

        string SingleForumPage { get; set; }

        string EditPostPage { get; set; }
    }

    internal interface ISingleForum
    {
        string ProviderName { get; set; }

        string AllForumsPage { get; set; }

        string SingleThreadPage { get; set; }

        string EditPostPage { get; set; }
    }

    public interface ICategory
    {
        Guid ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        System.Collections.IList Forums { get; }
    }

    public interface IForumList
    {
        string ProviderName { get; set; }
        string SingleForumPage { get; set; }
    }

    public interface IForum
    {
        Guid ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        DateTime DateCreated { get; set; }
        bool DenyAnonymous { get; set; }
        bool ModeratePosts { get; set; }
        ICategory Category { get; set; }
        ForumStatus Status { get; set; }
        System.Collections.IList Posts { get; }
    }

    public interface IPost
    {
        Guid ID { get; set; }
        string Title { get; set; }
        string Content { get; set; }
        DateTime DateCreated { get; set; }
        string AuthorIP { get; set; }
        /// <summary>
        /// SingleThread treats a post whose Parent is null as the thread start, so deleting that
        /// post sends the user back to the forum instead of redrawing the thread.
        /// </summary>
        IPost Parent { get; set; }
        /// <summary>
        /// Despite its name this holds the forum object; SingleThread reads its ID for redirects
        /// and its Status for lock checks.
        /// </summary>
        IForum ForumID { get; set; }
        IPost Thread { get; set; }
        string Owner { get; set; }
        /// <summary>
        /// SingleThread compares a thread's Status with ThreadLocked and its forum's Status with
        /// Locked to decide whether action buttons are enabled.
        /// </summary>
        PostStatus Status { get; set; }
    }
}
