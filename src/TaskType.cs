/*
 * Keys each upload task and its tile, plus the Complete, Waiting and Error tiles.
 */
namespace PublishingManager5
{
    public enum TaskType
    {
        Manifest,
        SystemFile,
        Hero,
        Confirm,
        Email,
        RemoveHero,
        RemoveEmail,
        RemoveConfirm,
        Complete,
        Waiting,
        Error
    }
}
