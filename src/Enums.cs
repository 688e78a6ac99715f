namespace Telerik.Forums
{
    /// <summary>
    /// Represents variables used in Forums module. 
    /// </summary>
    /// <seealso cref="Telerik.Forums.ForumManager"/>
    public enum Variables
    {
        SecurityRootID,
    }

    /// <summary>
    /// Represents the forum's status
    /// </summary>
    public enum ForumStatus
    {
        Visible,
        Hidden,
        Locked,
    }

    /// <summary>
    /// Represents the post's status
    /// </summary>
    public enum PostStatus
    {
        ThreadVisible,
        ThreadHidden,
        ThreadLocked,
        PostVisible,
        PostHidden,
        /// <summary>
        /// PostPending and PostModerated share PostHidden's value, so once stored or compared the
        /// three cannot be told apart.
        /// </summary>
        PostPending = PostHidden,
        PostModerated = PostHidden,
    }
}
