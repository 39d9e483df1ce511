/*
 * Names the actions a record can take: upload, e-mail, confirm or ignore.
 */
namespace PublishingManager5
{
    public enum UploadAction
    {
        Hero,
        Email,
        Confirm,
        Ignore
    }
}
