namespace PublishingManager5
{
    /// <summary>
    /// What a manifest line such as "#Email|Run" asks of an action.
    /// </summary>
    public enum UploadTaskAction
    {
        Run,
        Skip
    }
}
