namespace PublishingManager5
{
    /// <summary>
    /// Asks the user a question and returns the answer as an int.
    /// </summary>
    public interface IVeiwService
    {
        int ShowDialog();
    }
}
