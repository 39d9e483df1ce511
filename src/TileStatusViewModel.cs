/*
 * Task view model type for tile status, adding no members.
 */
namespace PublishingManager5
{
    public class TileStatusViewModel : TaskViewModel
    {
    }
}
